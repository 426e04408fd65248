/*
 * Rewrites script text before it is sent out. Calls to alert( and confirm( become alert2( and
 * confirm2(, and .innerText becomes .textContent when DomLib.IsGecko is set. Each jsUserInGroup(
 * call gets the user's group as a quoted first argument. Every pass scans left to right and jumps
 * past the text it just inserted.
 */
using System;
using System.Web;

namespace DravaTor.C
{
  public class JavaScript
  {
    public static void ReplaceVariables(ref string value, User user)
    {
      string s1 = "alert(";
      int i = 0;
      while (i < value.Length && (i = value.IndexOf(s1, i)) != -1)
      {
        string s2 = "alert2(";
        value = value.Substring(0, i) + s2 + value.Substring(i + s1.Length);
        i += s2.Length;
      }
      s1 = "confirm(";
      i = 0;
      while (i < value.Length && (i = value.IndexOf(s1, i)) != -1)
      {
        string s2 = "confirm2(";
        value = value.Substring(0, i) + s2 + value.Substring(i + s1.Length);
        i += s2.Length;
      }
      s1 = ".innerText";
      i = 0;
      while (i < value.Length && (i = value.IndexOf(s1, i)) != -1)
      {
        if (DomLib.IsGecko)
        {
          string s2 = ".textContent";
          value = value.Substring(0, i) + s2 + value.Substring(i + s1.Length);
          i += s2.Length;
        }
        else i++;
      }
      s1 = "jsUserInGroup(";
      i = 0;
      while (i < value.Length && (i = value.IndexOf(s1, i)) != -1)
      {
        // The inserted text itself contains jsUserInGroup(, so skipping past it keeps the loop
        // from matching it forever. An empty GroupId gives ''. Otherwise the argument is
        // GroupId;GroupName passed through Client.Text.
        string s2 = "jsUserInGroup('" + Client.Text(user.GroupId.Length == 0 ? "" : user.GroupId + ";" + user.GroupName) + "', ";
        value = value.Substring(0, i) + s2 + value.Substring(i + s1.Length);
        i += s2.Length;
      }
    }
  }
}
