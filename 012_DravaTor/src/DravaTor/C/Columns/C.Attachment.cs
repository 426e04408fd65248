/*
 * Holds the settings of an attachment column: the constructor fills them from the cached column
 * row and loads its rights, and Row copies them into a new detached row of a table the caller
 * supplies, with type fixed to Attachment. An id of 0 skips all loading and leaves the defaults
 * shown, including sortid 1000 and the default rights.
 */
using System.Data;
using System.Collections;

namespace DravaTor.C.Columns {
  internal class Attachment {
    private int id;

    private int form;

    private int sortid=1000;

    private string name="";

    private bool system;

    private ArrayList rights=DravaTor.C.Rights.Default;

    public Attachment(int id,DbConnection conn) {
      if (id==0) return;

      DataRow row=ColumnInfo.FromCache(id,conn);
      if (row!=null) {
        this.id=id;

        system=Parser.ToBool(row["system"]);
        form=Parser.ToInt32(row["form"]);
        sortid=Parser.ToInt32(row["sortid"]);
        name=row["name"].ToString();
      }
      // Rights load even when the cache returned no row; in that case id stays 0.
      rights=ColumnInfo.LoadRights(id,conn);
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

    public string Name {
      get { return name; }
      set { name=value; }
    }

    public ArrayList Rights {
      get { return rights; }
      set { rights=value; }
    }

    public DataRow Row(DataTable columns) {
      DataRow row=columns.NewRow();
      row["id"]=id;
      row["system"]=system;
      row["form"]=form;
      row["sortid"]=sortid;
      row["type"]="Attachment";
      row["name"]=name;
      row["visible"]=true.ToString();

      return row;
    }
  }
}
