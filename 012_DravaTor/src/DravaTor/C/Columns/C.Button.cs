/*
 * Models a button column in the scolumns table: the constructor loads its settings and rights from
 * the cache, properties edit them, Save writes the row and then the rights, and Row builds an
 * unsaved DataRow with the same values. Several settings reuse columns named for other purposes,
 * such as def for the target form and readonly for the open-form flag, so the constructor, Save
 * and Row must keep the same mapping. Saving creates no database column or index, and the visible
 * column is always written as True.
 */
using System;
using System.Data;
using System.Collections;

namespace DravaTor.C.Columns {
  internal class Button {
    /// <summary>
    /// These on-click kinds are stored in texttype, and their values are not in declaration order:
    /// Type_ViewPage is 4 and Type_PrintTemplate is 2.
    /// </summary>
    public const int Type_JavaScript=0;
    public const int Type_Form=1;
    public const int Type_ViewPage=4;
    public const int Type_PrintTemplate=2;
    public const int Type_Script=3;
    public const int Type_Save=5;

    /// <summary>
    /// The on-click types as the designer page lists them (values as the Type_ constants).
    /// </summary>
    public enum JavaScriptType {
      Undefined=Type_JavaScript,
      NewForm=Type_Form,
      Url=Type_ViewPage,
      PrintTemplate=Type_PrintTemplate,
      Script=Type_Script
    }

    private int id;

    private int form;

    private int sortid=1000;

    private string name="";

    private bool system;

    /// <summary>
    /// A new button starts as Type_JavaScript (0).
    /// </summary>
    private int onClickType=Type_JavaScript;

    private string onclick="";

    /// <summary>
    /// Kept in the def column, which Save and Row write as text.
    /// </summary>
    private int gotoForm;

    private int gotoViewPage;

    private string printTemplate="";

    private string width="";

    private bool hidden;

    /// <summary>
    /// saveRecord maps to the requiredfield column and saveRecord2 to the checked column.
    /// </summary>
    private bool saveRecord;

    private bool runScript;

    private bool saveRecord2;

    private bool copyRows;

    private int sheet;

    private bool alternateColor;

    private bool byValues;

    private bool sheets;

    private bool pdf;

    private bool email;

    private bool openform;

    private bool snaptoprevious;

    private int helpType;

    private string helpText="";

    private int helpQuery;

    private ArrayList rights=DravaTor.C.Rights.Default;

    public Button(int id,DbConnection conn) {
      // An id of 0 returns before rights load, so a new button keeps the default rights.
      if (id==0) return;

      DataRow row=ColumnInfo.FromCache(id,conn);
      // If the cache has no row, id stays 0 just as for a new button, but rights still load for
      // the given id.
      if (row!=null) {
        this.id=id;

        system=Parser.ToBool(row["system"]);
        form=Parser.ToInt32(row["form"]);
        sortid=Parser.ToInt32(row["sortid"]);
        name=row["name"].ToString();
        // texttype is read as the on-click type, and def as the target form id.
        onClickType=Parser.ToInt32(row["texttype"]);
        onclick=row["onclick"].ToString();
        gotoForm=Parser.ToInt32(row["def"]);
        gotoViewPage=Parser.ToInt32(row["gotoviewpage"]);
        printTemplate=row["printtemplate"].ToString();
        width=row["width"].ToString();
        hidden=Parser.ToBool(row["hidden"]);
        saveRecord=Parser.ToBool(row["requiredfield"]);
        runScript=Parser.ToBool(row["runscript"]);
        saveRecord2=Parser.ToBool(row["checked"]);
        copyRows=Parser.ToBool(row["copyrows"]);
        sheet=Parser.ToInt32(row["sheet"]);
        alternateColor=Parser.ToBool(row["alternatecolor"]);
        byValues=Parser.ToBool(row["byvalues"]);
        pdf=Parser.ToBool(row["pdf"]);
        sheets=Parser.ToBool(row["sheets"]);
        email=Parser.ToBool(row["excelimport"]);
        // email and openform come from the excelimport and readonly columns, which are the same
        // columns Save writes them to.
        openform=Parser.ToBool(row["readonly"]);
        snaptoprevious=Parser.ToBool(row["snaptoprevious"]);
        helpType=Parser.ToInt32(row["help_type"]);
        helpText=row["help_text"].ToString();
        helpQuery=Parser.ToInt32(row["helpquery"]);
      }

      rights=ColumnInfo.LoadRights(id,conn);
    }

    /// <summary>
    /// Read-only; it changes only when Save stores the id that the saver returns.
    /// </summary>
    public int ID {
      get { return id; }
    }

    /// <summary>
    /// Write-only: form is set here or by loading, and Save and Row write it out.
    /// </summary>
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

    public string Name {
      get { return name; }
      set { name=value; }
    }

    public int OnClickType {
      get { return onClickType; }
      set { onClickType=value; }
    }

    public string OnClick {
      get { return onclick; }
      set { onclick=value; }
    }

    public int GotoForm {
      get { return gotoForm; }
      set { gotoForm=value; }
    }

    public int GotoViewPage {
      get { return gotoViewPage; }
      set { gotoViewPage=value; }
    }

    public string PrintTemplate {
      get { return printTemplate; }
      set { printTemplate=value; }
    }

    public string Width {
      get { return width; }
      set { width=value; }
    }

    public bool Hidden {
      get { return hidden; }
      set { hidden=value; }
    }

    public bool SaveRecord {
      get { return saveRecord; }
      set { saveRecord=value; }
    }

    public bool RunScript {
      get { return runScript; }
      set { runScript=value; }
    }

    public bool SaveRecord2 {
      get { return saveRecord2; }
      set { saveRecord2=value; }
    }

    public bool CopyRows {
      get { return copyRows; }
      set { copyRows=value; }
    }

    public int Sheet {
      get { return sheet; }
      set { sheet=value; }
    }

    public bool AlternateColor {
      get { return alternateColor; }
      set { alternateColor=value; }
    }

    public bool ByValues {
      get { return byValues; }
      set { byValues=value; }
    }

    public bool Sheets {
      get { return sheets; }
      set { sheets=value; }
    }

    public bool Pdf {
      get { return pdf; }
      set { pdf=value; }
    }

    public bool Email {
      get { return email; }
      set { email=value; }
    }

    public bool OpenForm {
      get { return openform; }
      set { openform=value; }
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

    public ArrayList Rights {
      get { return rights; }
      set { rights=value; }
    }

    /// <summary>
    /// Writes every field to scolumns under id (0 for a new button), takes the id the saver
    /// returns, and stores booleans as True or False text.
    /// </summary>
    public int Save(DbCommand cmd) {
      DataSaver saver=new DataSaver("scolumns",id,cmd);
      saver.Add("system",system.ToString());
      saver.Add("form",form);
      saver.Add("sortid",sortid);
      saver.Add("type","Button");
      saver.Add("name",name);
      saver.Add("texttype",onClickType);
      saver.Add("onclick",onclick);
      saver.Add("def",gotoForm.ToString());
      saver.Add("gotoviewpage",gotoViewPage);
      saver.Add("printtemplate",printTemplate);
      // An empty width is stored as NULL instead of an empty string.
      if (width=="") saver.Add("width",DBNull.Value);
      else saver.Add("width",width);
      saver.Add("hidden",hidden.ToString());
      saver.Add("requiredfield",saveRecord.ToString());
      saver.Add("runscript",runScript.ToString());
      saver.Add("checked",saveRecord2.ToString());
      saver.Add("copyrows",copyRows.ToString());
      saver.Add("sheet",sheet);
      saver.Add("alternatecolor",alternateColor.ToString());
      saver.Add("byvalues",byValues.ToString());
      saver.Add("sheets",sheets.ToString());
      saver.Add("pdf",pdf.ToString());
      saver.Add("excelimport",email.ToString());
      saver.Add("readonly",openform.ToString());
      saver.Add("snaptoprevious",snaptoprevious.ToString());
      saver.Add("help_type",helpType);
      saver.Add("help_text",helpText);
      saver.Add("helpquery",helpQuery);
      // No field backs visible, so it is always saved as True.
      saver.Add("visible",true.ToString());
      id=saver.Execute();

      // Rights are written after the row so that they are keyed by the final id, including a newly
      // assigned one.
      DravaTor.C.Rights.Save_Column(id,rights,cmd);

      return id;
    }

    /// <summary>
    /// Builds a row with the values that Save writes, including pdf, sheets, excelimport and readonly.
    /// </summary>
    public DataRow Row(DataTable columns) {
      // NewRow gives a row that is not yet in the table, so the caller must add it; it carries the
      // id as it stands now, which is 0 before the first Save.
      DataRow row=columns.NewRow();
      row["id"]=id;
      row["system"]=system.ToString();
      row["form"]=form;
      row["sortid"]=sortid;
      row["type"]="Button";
      row["name"]=name;
      row["texttype"]=onClickType;
      row["onclick"]=onclick;
      row["def"]=gotoForm.ToString();
      row["gotoviewpage"]=gotoViewPage;
      row["printtemplate"]=printTemplate;
      if (width=="") row["width"]=DBNull.Value;
      else row["width"]=width;
      row["hidden"]=hidden.ToString();
      row["requiredfield"]=saveRecord.ToString();
      row["runscript"]=runScript.ToString();
      row["checked"]=saveRecord2.ToString();
      row["copyrows"]=copyRows.ToString();
      row["sheet"]=sheet;
      row["alternatecolor"]=alternateColor.ToString();
      row["byvalues"]=byValues.ToString();
      row["sheets"]=sheets.ToString();
      row["pdf"]=pdf.ToString();
      row["excelimport"]=email.ToString();
      row["readonly"]=openform.ToString();
      row["snaptoprevious"]=snaptoprevious.ToString();
      row["help_type"]=helpType;
      row["help_text"]=helpText;
      row["helpquery"]=helpQuery;
      row["visible"]=true.ToString();

      return row;
    }
  }
}
