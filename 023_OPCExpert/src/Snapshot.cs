/*
 * Produces pieces of a system snapshot report: Windows uptime read from a performance counter, a
 * readable "last restart" sentence built from it, tree nodes for a WinForms TreeView, a separator
 * line, and XML text escaping. TextToXml turns the indented text report into nested Item elements.
 * It finds the first line with FormFeedSeparator's length, compares lines against that separator
 * and escapes each title with ConvertCharacter. The class holds no fields, so its calls share no
 * state and need no set order.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Management;

namespace OPCExpert
{
  internal class Snapshot
  {

    public Snapshot()
    {
    }

    TreeNode GetNode(string sName, string sContent)
    {
      TreeNode tn = new TreeNode();
      tn.Text = sContent;
      tn.Name = sName;
      return tn;
    }

    public TimeSpan UpTime
    {
      get
      {
        // A new counter is opened and disposed on every read of the property, so each read costs a
        // fresh counter setup.
        using (var uptime = new PerformanceCounter("System", "System Up Time"))
        {
          uptime.NextValue();       //Call this an extra time before reading its value
          // The counter reports seconds as a float, for example 90061 becomes 1 day, 1 hour, 1
          // minute and 1 second.
          return TimeSpan.FromSeconds(uptime.NextValue());
        }
      }
    }

    /// <summary>
    /// Works out the boot time as the current time minus UpTime, then adds a relative phrase whose
    /// wording depends on days, hours and minutes.
    /// </summary>
    public string GetLastRestart() // From https://codereview.stackexchange.com/questions/27826/checking-the-uptime-of-a-system-that-has-been-running-for-a-long-time
    {
      TimeSpan up9;
      DateTime dt, then;

      up9 = this.UpTime;
      dt = System.DateTime.Now;
      then = dt - up9;
      string dtAsString, message;
      // At 49 days or more the text says "on or before" a date exactly 49 days back; an uptime of
      // 60 days gives the same date as one of 49.
      if (up9.Days >= 49)
      {
        // Make sure that the TimeSpan is NOT greater than 49 days
        up9 = new TimeSpan(49, 0, 0, 0);
        then = dt - up9;
        dtAsString =  then.ToString();
        message = string.Format("Windows was started on or before {0}", dtAsString);
      }
      else
      {
        dtAsString = then.ToString();
        message = string.Format("Windows was started on {0}", dtAsString);
        // Once a day or more has passed, hours and minutes are dropped: 3 days 5 hours gives "(3
        // days ago)".
        if (up9.Days > 0)
        {
          if (up9.Days > 1)
            message += string.Format(" ({0} days ago)", up9.Days);
          else
            message += string.Format(" ({0} day ago)", up9.Days);
        }
        else
        {
          // Under one hour only minutes are shown, and both 0 and 1 minute print "(1 minute ago)".
          if (up9.Hours < 1)
          {
            if (up9.Minutes > 1)
              message += string.Format(" ({0} minutes ago)", up9.Minutes);
            else
              message += string.Format(" (1 minute ago)", up9.Days);
          }
          else
          {

          // For example 2 hours 30 minutes gives "(2 hours and 30 minutes ago)".
          if (up9.Hours > 1)
            {
              if (up9.Minutes < 1)
                message += string.Format(" ({0} hours ago)", up9.Hours);
              else if(up9.Minutes == 1)
                message += string.Format(" ({0} hours and 1 minute ago)", up9.Hours);
              else
                message += string.Format(" ({0} hours and {1} minutes ago)", up9.Hours, up9.Minutes );

            }
            else
            {
              if (up9.Minutes < 1)
                message += string.Format(" (1 hour ago)");
              else if (up9.Minutes == 1)
                message += string.Format(" (1 hour and 1 minute ago)");
              else
                message += string.Format(" (1 hour and {0} minutes ago)", up9.Minutes);
            }
          } // hours
        } // days
      } // before 49 days
      return message;
    }


    /// <summary>
    /// Returns a "FireWall" node whose two children carry fixed label text.
    /// </summary>
    TreeNode WindowsFireWall(string sComputer)
    {

      TreeNode tn = GetNode("FireWall", "Winows firewall");

      tn.Nodes.Add("Profile", "Profile: Public is active");
      tn.Nodes.Add("FirewallStatus", "Firewall Status: Disabled");

      return tn;
    }

    internal string FormFeedSeparator()
    {

      int nCounter = 60;
      // The result is "\n" followed by 60 '=' characters, 61 characters in all.
      string form_feed_seperator = "\n";
      for (int i = 0; i < nCounter; i++)
        form_feed_seperator += "=";

      return form_feed_seperator;
    }

    string ConvertCharacter(string csOriginal, bool bToXml)
    {
      if (csOriginal == "")
      {
        csOriginal = "";

      }
      else
      {
        // '&' is replaced first so the '&' inside entities added by the later replaces is not
        // escaped again: "a<b" becomes "a&lt;b".
        if (bToXml)
        {
          csOriginal = csOriginal.Replace("&", "&amp;");
          csOriginal = csOriginal.Replace("\"", "&quot;");
          csOriginal = csOriginal.Replace(">", "&gt;");
          csOriginal = csOriginal.Replace("<", "&lt;");
          csOriginal = csOriginal.Replace("%", "&#37;");
        }
        else
        {
          csOriginal = csOriginal.Replace("&quot;", "\"");
          csOriginal = csOriginal.Replace("&gt;", ">");
          csOriginal = csOriginal.Replace("&lt;", "<");
          csOriginal = csOriginal.Replace("&#37;", "%");
          // Decoding also turns "&nbsp;" into a space, although encoding never produces it.
          csOriginal = csOriginal.Replace("&nbsp;", " ");
          // '&amp;' is decoded last, so text like "&amp;lt;" becomes "&lt;" instead of "<".
          csOriginal = csOriginal.Replace("&amp;", "&");
        }
      }

      return csOriginal;
    }

  // Given the text content of a snapshot node, transform it into XML
  //
    internal string TextToXml(string csTextNatural)
    {
      string rc = "";
      string buffer = "";
      string csProcessed = "";
      int n = 0;
      int old_level, level = 0;
      int i = 0, j = 0, finish = 0;
      string openingTag = "\n<Item Title =\"";
      string closingTag = "\"/>";
      string closingClosingTag = "\">";
      string closingAndMore = "\n</Item>";

      string str;
      int k = 0;

      csProcessed = csTextNatural;
      // Searching and space counting use this lowercased copy, while titles are cut from the
      // original at the same positions, so the output keeps its case.
      csProcessed = csProcessed.ToLower();

      // Both the separator and the end marker must be present, otherwise the result is an empty
      // string.
      i = csProcessed.IndexOf("=======");
      if (i == -1)
        return "";

      finish = csProcessed.IndexOf("end of opc snapshot report");
      if (finish == -1)
        return "";

      rc = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>";
      rc += "\n<XML>";
      rc += "\n<Items>";

      // Starts the list with an Item that has an empty Title.
      rc += openingTag;
      rc += closingTag;


      // Skips the 61 characters of a separator, which moves past the 60 '=' and the following
      // newline to the start of the title line.
      i += FormFeedSeparator().Length;

      j = csProcessed.IndexOf('\n', i + 1);

      // Write next keyword
      buffer = openingTag;
      buffer += csTextNatural.Substring(i, j - i);
      rc += buffer;

      i = j;
      // Preprocessing.Count One White space
      while (csProcessed[i + 1 + k] == ' ')
        k += 1;
      if (k == 0)
        k = 1;

      // Each pass reads one line, starting just after the newline at i, until the end marker is
      // reached.
      while (i < finish - 1)
      {
        n = 0;
        while (csProcessed[i + 1 + n] == ' ')
          n += 1;

        i += n; // directly translates to snapshot level

        old_level = level;
        // With k=2, a line with 5 leading spaces gets level 2, and i moves back by 1 so the extra
        // space stays in the title.
        level = n / k;
        if (n % k != 0)
          i = i - (n % k);


        // A deeper line leaves the previous Item open with ">" so the new one nests inside it.
        // Otherwise the previous Item is closed with "/>" and one "</Item>" is added per level
        // dropped; going from level 3 to 1 adds two.
        if (level > old_level)
          buffer = closingClosingTag;
        else
        {
          buffer = closingTag;
          for (int s = 0; s < old_level - level; s++)
            buffer = buffer + closingAndMore;
        }
        j = csProcessed.IndexOf('\n', i + 1);
        buffer = buffer + openingTag;
        str = csTextNatural.Substring(i + 1, j - i - 1);
        str = ConvertCharacter(str, true); // Convert to XML
        // A line that equals the separator gets an empty title.
        if (("\n" + str) != FormFeedSeparator())
        {
          buffer += str;
        }
        i = j;
        rc += buffer;


      }
      // Closes the last item, then every parent that is still open.
      rc += "\"/>";
      for (int s = 0; s < level; s++)
        rc += closingAndMore;
      rc += "\n</Items>\n</XML>";
      return rc;
    }
  }
}
