/*
 * Models a calendar column in the scolumns table: the constructor loads its settings and rights
 * from the cache, properties edit them, and Save writes the row and then the rights under the id
 * the saver returns. The color setting is kept in the def column, the multi-calendar flag in
 * alternatecolor and the hide-holidays flag in copyrows, and both flags are saved as True or False
 * text.
 */
using System.Data;
using System.Collections;

namespace DravaTor.C.Columns {
  internal class Calendar {
    private int id;

    private int form;

    private int sortid=1000;

    private string name="";

    public const int ColumnFrom=0;

    public const int ColumnTo=1;

    public const int ColumnText=2;

    public const int ColumnToolTip=3;

    public const int ColumnColor=4;

    private int query;

    private string color="";

    private bool multiCalendar;

    private bool hideholidays;

    private bool system;

    private ArrayList rights=DravaTor.C.Rights.Default;

    public Calendar(int id,DbConnection conn) {
      // An id of 0 returns before rights load and keeps the defaults; sortid stays 1000, which
      // Save writes because no property changes it.
      if (id==0) return;

      DataRow row=ColumnInfo.FromCache(id,conn);
      if (row!=null) {
        this.id=id;

        system=Parser.ToBool(row["system"]);
        form=Parser.ToInt32(row["form"]);
        sortid=Parser.ToInt32(row["sortid"]);
        name=row["name"].ToString();
        query=Parser.ToInt32(row["query"]);
        color=row["def"].ToString();
        multiCalendar=Parser.ToBool(row["alternatecolor"]);
        hideholidays=Parser.ToBool(row["copyrows"]);
      }

      // Runs even when the cache had no row.
      rights=ColumnInfo.LoadRights(id,conn);
    }

    public int ID {
      get { return id; }
    }

    public int Form {
      set { form=value; }
    }

    public bool System {
      get { return system; }
      set { system=value; }
    }

    public string Name {
      get { return name; }
      set { name=value; }
    }

    public int Query {
      get { return query; }
      set { query=value; }
    }

    public string Color {
      get { return color; }
      set { color=value; }
    }

    public bool MultiCalendar {
      get { return multiCalendar; }
      set { multiCalendar=value; }
    }

    public bool HideHolidays {
      get { return hideholidays; }
      set { hideholidays=value; }
    }

    public ArrayList Rights {
      get { return rights; }
      set { rights=value; }
    }

    public int Save(DbCommand cmd) {
      DataSaver saver=new DataSaver("scolumns",id,cmd);
      saver.Add("system",system.ToString());
      saver.Add("form",form);
      saver.Add("sortid",sortid);
      saver.Add("type","Calendar");
      saver.Add("name",name);
      saver.Add("query",query);
      saver.Add("def",color);
      saver.Add("alternatecolor",multiCalendar.ToString());
      saver.Add("copyrows",hideholidays.ToString());
      // id is replaced by the saved row's id, so the rights below are saved under it.
      id=saver.Execute();      

      DravaTor.C.Rights.Save_Column(id,rights,cmd);

      return id;
    }
  }
}
