/*
 * Reads network adapter MAC addresses through WMI and checks licence entries. MAC() returns one
 * address, MAC(bool, bool) lists addresses in a table, and MACs joins them with "|". Get(string)
 * looks for a token in the decrypted licence, while Get(int[], ...) builds a display string of the
 * user count and modules. Each WMI query swallows errors and disposes the collection and class in
 * finally, so a failure means fewer or no addresses rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Data;

namespace DravaTor.C
{
  internal class Licence
  {
    /// <summary>
    /// Prefers Win32_NetworkAdapterConfiguration. The first adapter with a MACAddress and IPEnabled
    /// true wins, with colons turned into hyphens, for example 00:1A:2B becoming 00-1A-2B. Each
    /// object is disposed before the break.
    /// </summary>
    public static string MAC()
    {
      string mac = null;

      ManagementClass mc1 = null;
      ManagementObjectCollection moc = null;
      try
      {
        mc1 = new ManagementClass("Win32_NetworkAdapterConfiguration");
        moc = mc1.GetInstances();
        foreach (ManagementObject mo in moc)
        {
          if (mo["MACAddress"] != null && mo["IPEnabled"] != null && (bool)mo["IPEnabled"])
          {
            mac = mo["MACAddress"].ToString().Replace(":", "-");
          }

          mo.Dispose();

          if (mac != null) break;
        }
      }
      catch { }
      finally
      {
        if (moc != null)
        {
          moc.Dispose();
          moc = null;
        }
        if (mc1 != null)
        {
          mc1.Dispose();
          mc1 = null;
        }
      }

      if (mac != null) return mac;

      // Fallback query, used only when no IP-enabled adapter was found above. It returns null if
      // no adapter reports a MACAddress.
      try
      {
        mc1 = new ManagementClass("Win32_NetworkAdapter");
        moc = mc1.GetInstances();
        foreach (ManagementObject mo in moc)
        {
          if (mo["MACAddress"] != null)
          {
            string name = Parser.ToString(mo["Name"]);

            mac = name;
            // mac is first set to the adapter name. For an adapter whose name contains Miniport or
            // RAS it keeps that name, so the loop stops and the name is returned in place of an
            // address.
            if (name.IndexOf("Miniport") == -1 && mac.IndexOf("RAS") == -1)
            {
              mac = mo["MACAddress"].ToString().Replace(":", "-");
            }
          }

          mo.Dispose();

          if (mac != null) break;
        }
      }
      catch { }
      finally
      {
        if (moc != null)
        {
          moc.Dispose();
          moc = null;
        }
        if (mc1 != null)
        {
          mc1.Dispose();
          mc1 = null;
        }
      }

      return mac;
    }

    /// <summary>
    /// The two flags choose which WMI classes are read. Rows are added in class order, so an
    /// adapter seen by both classes appears twice. Win32_NetworkAdapter rows get "-" in the IP
    /// Enabled column because that query does not read it.
    /// </summary>
    public static DataTable MAC(bool Win32_NetworkAdapterConfiguration, bool Win32_NetworkAdapter)
    {
      DataTable dt = new DataTable();
      dt.Columns.Add("Collection");
      dt.Columns.Add("MAC");
      dt.Columns.Add("Description");
      dt.Columns.Add("IP Enabled");

      ManagementClass mc1 = null;
      ManagementObjectCollection moc = null;

      if (Win32_NetworkAdapterConfiguration)
      {
        try
        {
          mc1 = new ManagementClass("Win32_NetworkAdapterConfiguration");
          moc = mc1.GetInstances();
          foreach (ManagementObject mo in moc)
          {
            if (mo["MACAddress"] != null)
            {
              dt.Rows.Add(new object[] {
                "Win32_NetworkAdapterConfiguration",
                mo["MACAddress"].ToString().Replace(":", "-"),
                (string)Parser.ToString(mo["Description"]),
                mo["IPEnabled"] });
            }

            mo.Dispose();
          }
        }
        catch { }
        finally
        {
          if (moc != null)
          {
            moc.Dispose();
            moc = null;
          }
          if (mc1 != null)
          {
            mc1.Dispose();
            mc1 = null;
          }
        }
      }

      if (Win32_NetworkAdapter)
      {
        try
        {
          mc1 = new ManagementClass("Win32_NetworkAdapter");
          moc = mc1.GetInstances();
          foreach (ManagementObject mo in moc)
          {
            if (mo["MACAddress"] != null)
            {
              dt.Rows.Add(new object[] {
                "Win32_NetworkAdapter",
                mo["MACAddress"].ToString().Replace(":", "-"),
                (string)Parser.ToString(mo["Name"]),
                "-" });
            }

            mo.Dispose();
          }
        }
        catch { }
        finally
        {
          if (moc != null)
          {
            moc.Dispose();
            moc = null;
          }
          if (mc1 != null)
          {
            mc1.Dispose();
            mc1 = null;
          }
        }
      }

      return dt;
    }

    /// <summary>
    /// Starts with value and appends "|" plus every address that differs from value, for example
    /// "AA-BB" plus CC-DD gives "AA-BB|CC-DD". Only matches of value are skipped, so an address
    /// reported by both classes is appended twice.
    /// </summary>
    public static string MACs(string value, bool Win32_NetworkAdapterConfiguration, bool Win32_NetworkAdapter)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      sb.Append(value);

      ManagementClass mc1 = null;
      ManagementObjectCollection moc = null;
      string mac;

      if (Win32_NetworkAdapterConfiguration)
      {
        try
        {
          mc1 = new ManagementClass("Win32_NetworkAdapterConfiguration");
          moc = mc1.GetInstances();
          foreach (ManagementObject mo in moc)
          {
            if (mo["MACAddress"] != null)
            {
              if ((mac = mo["MACAddress"].ToString().Replace(":", "-")) != value)
              {
                sb.Append("|");
                sb.Append(mac);
              }
            }

            mo.Dispose();
          }
        }
        catch { }
        finally
        {
          if (moc != null)
          {
            moc.Dispose();
            moc = null;
          }
          if (mc1 != null)
          {
            mc1.Dispose();
            mc1 = null;
          }
        }
      }

      if (Win32_NetworkAdapter)
      {
        try
        {
          mc1 = new ManagementClass("Win32_NetworkAdapter");
          moc = mc1.GetInstances();
          foreach (ManagementObject mo in moc)
          {
            if (mo["MACAddress"] != null)
            {
              if ((mac = mo["MACAddress"].ToString().Replace(":", "-")) != value)
              {
                sb.Append("|");
                sb.Append(mac);
              }
            }

            mo.Dispose();
          }
        }
        catch { }
        finally
        {
          if (moc != null)
          {
            moc.Dispose();
            moc = null;
          }
          if (mc1 != null)
          {
            mc1.Dispose();
            mc1 = null;
          }
        }
      }

      return sb.ToString();
    }

    /// <summary>
    /// Decrypts Sys.Licence with key_Licence and IV, splits on ';' and looks for an exact,
    /// case-sensitive match. Any exception, such as a failed decrypt, yields false.
    /// </summary>
    public static bool Get(string value)
    {
      try
      {
        foreach (string s in Security.Decrypt(Sys.Licence.ToString(), Security.key_Licence, Security.IV).Split(';'))
        {
          if (s == value) return true;
        }
        return false;
      }
      catch { return false; }
    }

    /// <summary>
    /// n needs at least two entries, n[0] and n[1]. If n[1] &gt; 0, Dictionary[530] is formatted
    /// with "n0+n1", so {10, 2} gives "10+2". Otherwise 1 uses 528, 2 to 4 use 529 and other counts
    /// use 530.
    /// </summary>
    public static string Get(int[] n, bool mail, bool excel, bool word, bool pdf, bool chart, bool elearning, bool fileupload, bool gallery, User user)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();

      string userName;
      if (n[1] > 0)
      {
        userName = string.Format(user.Dictionary[530], n[0] + "+" + n[1]);
      }
      else
      {
        switch (n[0])
        {
          case 1: userName = user.Dictionary[528]; break;
          case 2:
          case 3:
          case 4: userName = string.Format(user.Dictionary[529], n[0]); break;
          default: userName = string.Format(user.Dictionary[530], n[0]); break;
        }
      }

      if (mail)
      {
        // The first module gets the "Office " prefix and later Office modules get " + ".
        // FileUpload and Gallery are joined with ", ", so mail, excel and gallery give "Office
        // Mail + Excel, Gallery".
        sb.Append(sb.Length == 0 ? "Office " : " + ");
        sb.Append("Mail");
      }
      if (excel)
      {
        sb.Append(sb.Length == 0 ? "Office " : " + ");
        sb.Append("Excel");
      }
      if (word)
      {
        sb.Append(sb.Length == 0 ? "Office " : " + ");
        sb.Append("Word");
      }
      if (pdf)
      {
        sb.Append(sb.Length == 0 ? "Office " : " + ");
        sb.Append("Pdf");
      }
      if (chart)
      {
        sb.Append(sb.Length == 0 ? "Office " : " + ");
        sb.Append("Chart");
      }
      if (elearning)
      {
        sb.Append(sb.Length == 0 ? "Office " : " + ");
        sb.Append("E-Learning");
      }
      if (fileupload)
      {
        if (sb.Length != 0) sb.Append(", ");
        sb.Append("FileUpload");
      }
      if (gallery)
      {
        if (sb.Length != 0) sb.Append(", ");
        sb.Append("Gallery");
      }

      // The module list is added in parentheses only when at least one flag was set.
      return user.Join(" ", new object[] { userName, sb.Length == 0 ? "" : "(" + sb.ToString() + ")" });
    }
  }
}
