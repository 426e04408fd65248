/*
 * Fills an app-group dropdown and an app dropdown for the given user, and builds a client script
 * that narrows the app list to the chosen group. The group table is loaded first, because the app
 * table is built from it. Changing the group reruns the filter and resizes the table. The same
 * filter call is also written into the script, so it runs once for the initial selection. The
 * script is added to the literal, and both tables are disposed at the end.
 */
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;

namespace DravaTor.C
{
	internal class AppPicker
	{
		
		
		
		
    	
		public static void FillControl(bool hideSeparators,
										DropDownList ddlAppGroups, int nAppGroup, 
		                              DropDownList ddlApps, int nApp, Literal l,
		                              HtmlTable table,
		                              User user, DbConnection conn)
        {
			DataTable dtAppGroups = AppGroupInfo.Get(user, conn);
			
			StringBuilder sb = new StringBuilder();
			
			
            DravaTor.C.Client.JavaScript1(sb);
	
            Controls.ddl_Fill(ddlAppGroups, nAppGroup.ToString(),
                                dtAppGroups);
	
			// The app table is built from the group rows already loaded and gets the same builder,
			// so it can add its own script before the closing JavaScript2 call.
			DataTable	dtApps = ViewPagePicker.Apps(dtAppGroups, hideSeparators,
                                sb, user, conn);
	
            Controls.ddl_Fill(ddlApps, nApp.ToString(),
                                dtApps);
	
			// Once docready is set, the resize is delayed by 100 ms so that it runs after the
			// filter has changed the app list.
			ddlAppGroups.Attributes["onchange"] = 
				"jsFilterApps_CategoryPicker(this, " +
             		Client.ID(ddlApps) +
             		"); if (docready) setTimeout('" +
             		Client.Resize(table, true) +
               		"', 100);";
	
            sb.Append(" jsFilterApps_CategoryPicker(");
            sb.Append(Client.ID(ddlAppGroups));
            sb.Append(", ");
            sb.Append(Client.ID(ddlApps));
            sb.Append(");");
            
            DravaTor.C.Client.JavaScript2(sb);
        
			
			// Uses += so that any text already in the literal is kept ahead of the new script.
			l.Text += sb.ToString();
			
			dtAppGroups.Dispose();
			dtAppGroups = null;
			
			dtApps.Dispose();
			dtApps = null;
        }
	}
}
