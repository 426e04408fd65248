/*
 * Models an AutoSum column definition in the scolumns table: the constructor reads it from the
 * column cache and loads its conditions and rights, setters edit the in-memory copy, and Save
 * writes it all back through one DbCommand. Loading keeps a second copy of the index flag and the
 * index column list, and Save compares them with the edited values to queue index changes. A
 * column with no stored dbname gets a generated unique name, and Save creates a database column
 * for it.
 */
using System;
using System.Data;
using System.Collections;

namespace DravaTor.C.Columns {
  internal class AutoSum {
    private int id;

    private int form;

    private int sortid=1000;

    private string name="";

    private string name2="";

    /// <summary>
    /// index2 and indexcolumns2 keep the values as loaded, and no setter changes them; Save
    /// compares them with index and indexcolumns to decide whether to drop or create the index.
    /// </summary>
    private bool system,systemname,index,index2,snaptoprevious;

    private string indexcolumns="",indexcolumns2="";

    private string dbname;

    private string width="150",width2="",width3="";

    /// <summary>
    /// Stored in texttype; Save picks Double validation when it is 4.
    /// </summary>
    private int function=3;

    private int alignment=2;

    private int rnd=0;

    private bool hideFooter=false;

    private MultipleDataSaver onsave;

    private string onblur="",onchange="",onclick="",onfocus="";

    private bool readOnly=true;

    private DravaTorDictionary2 dictionary;

    private string symbol;

    private int def;

    private bool hidden;

    private string buttonOnClick="";

    private ArrayList conditions=null;

    private int helpType;

    private string helpText="";

    private int helpQuery;

    private bool showFilter;

    private int filterQuery;

    private int filterRpp;

    private ArrayList rights=DravaTor.C.Rights.Default;

    private bool visible=true;

    /// <summary>
    /// The rounding modes are zero or negative values stored in the rnd column; rnd keeps any value
    /// it is given, and Save writes it unchanged.
    /// </summary>
    public const int Rnd_No=0;
    public const int Rnd_Floor=-1;
    public const int Rnd_Ceiling=-2;
    public const int Rnd_0=-3;

    public AutoSum(int id,DravaTorDictionary2 dictionary,DbConnection conn) {
      this.dictionary=dictionary;

      // Set before the id check so that a new column also starts with this dictionary text; a
      // loaded row overwrites it with its own symbol.
      symbol=dictionary[319];

      if (id==0) return;

      DataRow row=ColumnInfo.FromCache(id,conn);

      if (row!=null) {
        this.id=id;

        system=Parser.ToBool(row["system"]);
        form=Parser.ToInt32(row["form"]);
        sortid=Parser.ToInt32(row["sortid"]);
        name=row["name"].ToString();
        name2=row["name2"].ToString();
        dbname=row["dbname"].ToString();
        index=index2=Parser.ToBool(row["indexcolumn"]);
        indexcolumns=indexcolumns2=row["indexcolumns"].ToString();
        def=Parser.ToInt32(row["def"]);
        function=Parser.ToInt32(row["texttype"]);
        // Example: a stored texttype of 0 or 7 becomes 3, while 4 stays 4.
        if (function<2 || function>6) function=3;
        rnd=Parser.ToInt32(row["rnd"]);
        width=row["width"].ToString();
        width2=row["width2"].ToString();
        width3=row["width3"].ToString();
        symbol=row["symbol"].ToString();
        alignment=Parser.ToInt32(row["alignment"]);
        hidden=Parser.ToBool(row["hidden"]);
        hideFooter=Parser.ToBool(row["hidefooter"]);
        readOnly=Parser.ToBool(row["readonly"]);
        snaptoprevious=Parser.ToBool(row["snaptoprevious"]);
        helpType=Parser.ToInt32(row["help_type"]);
        helpText=row["help_text"].ToString();
        helpQuery=Parser.ToInt32(row["helpquery"]);
        showFilter=Parser.ToBool(row["showfilter"]);
        filterQuery=Parser.ToInt32(row["filterquery"]);
        filterRpp=Parser.ToInt32(row["filterrpp"]);
        visible=Parser.ToBool(row["visible"]);
      }

      conditions=GetConditions(id,conn);

      rights=ColumnInfo.LoadRights(id,conn);
    }

    public static ArrayList GetConditions(int id,DbConnection conn) {
      // Reads through the cache the scolumns_conditions entries tied to this id; Save rewrites
      // that table keyed by conditioncolumn.
      return Cache.ArrayList("scolumns_conditions",0,"","id","conditioncolumn",id,conn);
    }

    public int ID {
      get { return id; }
    }

    public int Form {
      set { form=value; }
    }

    public int SortID {
      get { return sortid; }
      set { sortid=value; }
    }

    public bool System {
      get { return system; }
      set { system=value; }
    }

    public bool SystemName {
      set { systemname=value; }
    }

    public string Name {
      get { return name; }
      set { name=value; }
    }

    public string Name2 {
      get { return name2; }
      set { name2=value; }
    }

    public string DbName {
      get { return dbname; }
      set { dbname=value; }
    }

    public string NewDbName {
      // The current dbname, the four event handler strings and buttonOnClick are passed by
      // reference together with the loaded index2 flag, so SetNewDbName can change them in place
      // and collect its work in onsave, which only Save executes.
      set {
        if (onsave==null) onsave=new MultipleDataSaver();
        ColumnInfo.SetNewDbName(id,"AutoSum",null,index2,
          form,ref dbname,value,
          ref onblur,ref onchange,ref onclick,ref onfocus,
          ref buttonOnClick,
          onsave,null);
      }
    }

    public int Default {
      get { return def; }
      set { def=value; }
    }

    /// <summary>
    /// Save reads each element as a DataRow with the condition fields, so anything assigned here
    /// must hold rows of that shape.
    /// </summary>
    public ArrayList Conditions {
      get { return conditions; }
      set { conditions=value; }
    }

    public int Function {
      get { return function; }
      set { function=value; }
    }

    public int Rnd {
      get { return rnd; }
      set { rnd=value; }
    }

    public string Width {
      get { return width; }
      set { width=value; }
    }

    public string Width2 {
      get { return width2; }
      set { width2=value; }
    }

    public string Width3 {
      get { return width3; }
      set { width3=value; }
    }

    public string Symbol {
      get { return symbol; }
      set { symbol=value; }
    }

    public int Alignment {
      get { return alignment; }
      set { alignment=value; }
    }

    public bool Hidden {
      get { return hidden; }
      set { hidden=value; }
    }

    public bool HideFooter {
      get { return hideFooter; }
      set { hideFooter=value; }
    }

    public bool Index {
      get { return index; }
      set { index=value; }
    }

    public string IndexColumns {
      get { return indexcolumns; }
      set { indexcolumns=value; }
    }

    public bool ReadOnly {
      get { return readOnly; }
      set { readOnly=value; }
    }

    public bool SnapToPrevious {
      get { return snaptoprevious; }
      set { snaptoprevious=value; }
    }

    public int HelpType {
      get { return helpType; }
      set { helpType=value; }
    }

    public string HelpText {
      get { return helpText; }
      set { helpText=value; }
    }

    public int HelpQuery {
      get { return helpQuery; }
      set { helpQuery=value; }
    }

    public bool ShowFilter {
      get { return showFilter; }
      set { showFilter=value; }
    }

    public int FilterQuery {
      get { return filterQuery; }
      set { filterQuery=value; }
    }

    public int FilterRpp {
      get { return filterRpp; }
      set { filterRpp=value; }
    }

    public ArrayList Rights {
      get { return rights; }
      set { rights=value; }
    }

    public bool Visible {
      get { return visible; }
      set { visible=value; }
    }

    public int Save(string language,DbCommand cmd) {
      // Pending rename work runs before the scolumns row is written.
      if (onsave!=null) onsave.Execute(cmd);

      // Captured before Execute, which replaces id with the saved row's id.
      bool adding=id==0;

      FormInfo formInfo=null;

      DataSaver saver=new DataSaver("scolumns",id,cmd);
      saver.Add("system",system.ToString());
      saver.Add("form",form);
      saver.Add("sortid",sortid);
      saver.Add("type","AutoSum");
      saver.Add("name",name);
      saver.Add("name2",name2);
      // The assignment inside the call stores the generated name back in dbname, and the non-null
      // formInfo later selects the ColumnInfo.Create branch.
      if (dbname==null) {
        formInfo=new FormInfo(form,null);
        saver.Add("dbname",dbname=
          DbColumn.UniqueName(
            DravaTorDictionary.Translate(name,language),
            formInfo.DbName,!systemname,cmd));
      }
      else saver.Add("dbname",dbname);
      saver.Add("indexcolumn",index.ToString());
      saver.Add("indexcolumns",indexcolumns);
      // The local def shadows the field: it is a ColumnInfo for the column id held in this.def,
      // and its ID is what gets saved as def.
      ColumnInfo def=new ColumnInfo(this.def,false,null);
      // Example: function 4 gives Double; function 3 with a def column whose validation is empty
      // gives Integer; otherwise the def column's validation is used.
      saver.Add("validation",function==4?"Double":def.Validation==""?"Integer":def.Validation);
      saver.Add("def",def.ID.ToString());
      saver.Add("texttype",function);
      saver.Add("rnd",rnd);
      // An empty width becomes NULL, and any other width text is stored as it is.
      if (width=="") saver.Add("width",DBNull.Value);
      else saver.Add("width",width);
      // width2 and width3 are stored as integers, so "120" is written as 120 and a parsed 0
      // becomes NULL.
      int w2=Parser.ToInt32(width2);
      if (w2==0) saver.Add("width2",DBNull.Value);
      else saver.Add("width2",w2);
      int w3=Parser.ToInt32(width3);
      if (w3==0) saver.Add("width3",DBNull.Value);
      else saver.Add("width3",w3);
      saver.Add("symbol",symbol);
      saver.Add("alignment",alignment);
      saver.Add("hidden",hidden.ToString());
      saver.Add("hidefooter",hideFooter.ToString());
      saver.Add("readonly",readOnly.ToString());
      saver.Add("snaptoprevious",snaptoprevious.ToString());
      saver.Add("help_type",helpType);
      saver.Add("help_text",helpText);
      saver.Add("helpquery",helpQuery);
      saver.Add("showfilter",showFilter.ToString());
      saver.Add("filterquery",filterQuery);
      saver.Add("filterrpp",filterRpp);
      saver.Add("visible",visible.ToString());
      id=saver.Execute();

      MultipleDataSaver mds=new MultipleDataSaver();

      // The physical column and its index are created only for a freshly generated dbname; an
      // existing column compares the loaded index state with the edited one, and a new column that
      // was given a dbname gets no index work.
      if (formInfo!=null) {
        ColumnInfo.Create(
          formInfo.ID,formInfo.DbName,
          id,dbname,
          DbType.Get("AutoSum",null,0,cmd.Driver),
          index,indexcolumns,
          cmd,mds);
      }
      else if (!adding) {
        // Index tutkimus:

        if (index2 && !index) {
          // The index was switched off after loading, so it is dropped.
          formInfo=new FormInfo(form,null);
          DbColumn.DeleteIndex(id,dbname,
            formInfo.ID,formInfo.DbName,
            cmd.Driver,mds);
        }
        else if (!index2 && index) {
          // The index was switched on, so it is created over indexcolumns.
          formInfo=new FormInfo(form,null);
          DbColumn.CreateIndex(id,dbname,
            formInfo.ID,formInfo.DbName,
            indexcolumns,cmd.Driver,mds);
        }
        else if (index && indexcolumns2!=indexcolumns) {
          // The index is kept but its column list changed, so it is dropped and recreated with the
          // new list.
          formInfo=new FormInfo(form,null);
          DbColumn.DeleteIndex(id,dbname,
            formInfo.ID,formInfo.DbName,
            cmd.Driver,mds);
          DbColumn.CreateIndex(id,dbname,
            formInfo.ID,formInfo.DbName,
            indexcolumns,cmd.Driver,mds);
        }
      }

      // The queued create, delete and index statements run here, after the scolumns row exists.
      mds.Execute(cmd);

      // Ehdot:

      cmd.CommandText="DELETE FROM scolumns_conditions WHERE conditioncolumn = "+id;
      // All stored conditions for this column are deleted before the list is inserted again, so
      // the in-memory list replaces them completely; a null list leaves the column with none.
      cmd.ExecuteNonQuery();

      if (conditions!=null) {
        foreach (DataRow row in conditions) {
          saver=new DataSaver("scolumns_conditions",0,cmd);
          saver.Add("conditioncolumn",id);
          saver.Add("brackets_a",row["brackets_a"]);
          saver.Add("columnid",row["columnid"]);
          saver.Add("operator",row["operator"]);
          saver.Add("comparecolumn",row["comparecolumn"]);
          saver.Add("value",row["value"]);
          saver.Add("inquery",row["inquery"]);
          saver.Add("brackets_b",row["brackets_b"]);
          saver.Add("andor",row["andor"]);
          saver.Execute();
        }
      }

      DravaTor.C.Rights.Save_Column(id,rights,cmd);

      return id;
    }
  }
}
