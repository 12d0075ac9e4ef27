/*
 * Renders a JSON string into a RichTextBox as indented text, with values colored by kind. Each
 * printer walks the input one character at a time, with no parser. It tracks string state and
 * nesting depth, and writes keys, brackets and line breaks as it meets them. Pending value text is
 * flushed through a colored append when a comma or closing bracket arrives. The Sparkplug B mode
 * also remembers the most recent key, so type codes become type names and millisecond timestamps
 * become readable times. While a colored write is running it clears PaintText, and AvoidFlicker
 * uses that flag to answer paint messages.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace LiteInterfaces.Controls
{
  public partial class JsonTextbox : UserControl
  {
    /// <summary>
    /// SetText reads this on every call, so changing it affects only the next SetText and leaves
    /// the shown text as it is.
    /// </summary>
    public PrettifyMode FormatMode { get; set; } = PrettifyMode.IndentedWithColors;
    /// <summary>
    /// Entry n holds n spaces, for n from 0 to 63. The printers index it by indentLevel, which
    /// steps by 2, so each nesting depth adds two spaces. The array is static, and every new
    /// instance fills it again.
    /// </summary>
    private static string[] m_indents;
    private const string space = " ";
    private const string tab = " ";
    /// <summary>
    /// Windows paint message id, compared against Message.Msg in AvoidFlicker.
    /// </summary>
    private const short WM_PAINT = 0x000F;

    /// <summary>
    /// The setter only swaps the field, so later formatting writes to the new box; the control list
    /// is left unchanged.
    /// </summary>
    public RichTextBox RichTextBox { get => rtb; set => rtb = value; }

    public enum PrettifyMode
    {
      None,
      Indented,
      IndentedWithColors,
      SparkplugBFormatted
    }

    public JsonTextbox()
    {
      InitializeComponent();
      // Precomputes all indents once so the printers never build padding strings per line.
      m_indents = new string[64];
      for (int i = 0; i < m_indents.Length; i++)
      {
        m_indents[i] = GetIndent(space, i);
      }
    }

    /// <summary>
    /// This() runs first, so InitializeComponent and the indent table are set up before the field
    /// is pointed at the caller's box.
    /// </summary>
    public JsonTextbox(RichTextBox textbox) : this()
    {
      try
      {
        rtb = textbox;
        rtb.Font = new Font("Consolas", 9, FontStyle.Regular, GraphicsUnit.Point, 0);
        // DoubleBuffered is protected on Control, so it is set by reflection; any failure here,
        // like the font change, is swallowed by the empty catch.
        rtb.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(rtb, true, null);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// False only while AppendColoredText is writing.
    /// </summary>
    public bool PaintText = true;
    private void AppendColoredText(string text, Color color)
    {
      PaintText = false;
      // A zero-length selection at the end makes SelectionColor apply to the text appended next.
      this.rtb.SelectionStart = this.rtb.TextLength;
      this.rtb.SelectionLength = 0;
      this.rtb.SelectionColor = color;
      this.rtb.AppendText(text);
      // Restores the default color so later plain appends and typed text do not inherit the value
      // color.
      this.rtb.SelectionColor = this.rtb.ForeColor;
      PaintText = true;
    }
    private string GetIndent(string indent, int count)
    {
      return string.Concat(Enumerable.Repeat(indent, count));
    }
    /// <summary>
    /// Writes keys, brackets and separators uncolored, and sends each value to PrintPrettyValue.
    /// Trace for {"a":1}: the brace writes "{\n  ". The colon writes "\"a\":". The closing brace
    /// flushes "1" as red " 1", then writes "\n}". The result is three lines: {, then  "a": 1, then
    /// }.
    /// </summary>
    private void PrintPrettifyJson(string json)
    {
      rtb.Clear();
      int indentLevel = 0;
      bool isString = false;
      string currentText = string.Empty;
      // Both buffers collect every character since the last structural one. LastSeperator is what
      // a colon writes out as the key, and currentText is what a comma or closer flushes as a
      // colored value.
      string lastSeperator = string.Empty;
      for (int i = 0; i < json.Length; i++)
      {
        char cur = json[i];

        switch (cur)
        {
          case '{':
            {
              // Inside quotes, braces are ordinary text and go into both buffers.
              if (isString == false)
              {
                indentLevel += 2;
                if (i > 0)
                {
                  // Writes any pending uncolored text before the bracket, for example whitespace
                  // after a colon.
                  rtb.AppendText(lastSeperator);
                  rtb.AppendText($"{space}{cur}\n{m_indents[indentLevel]}");
                }
                else
                {
                  rtb.AppendText($"{cur}\n{m_indents[indentLevel]}");
                }
                lastSeperator = string.Empty;
                currentText = string.Empty;

              }
              else
              {
                lastSeperator += cur;
                currentText += cur;
              }
              break;
            }
          case '[':
            {
              if (isString == false)
              {
                indentLevel += 2;
                if (i > 0)
                {
                  rtb.AppendText(lastSeperator ?? "");
                  rtb.AppendText($"{space}{cur}\n{m_indents[indentLevel]}");
                }
                else
                {
                  rtb.AppendText($"{cur}\n{m_indents[indentLevel]}");
                }
                lastSeperator = string.Empty;
                currentText = string.Empty;
              }
              else
              {
                lastSeperator += cur;
                currentText += cur;
              }
              break;
            }
          case ']':
          case '}':
            {
              if (isString == false)
              {
                indentLevel -= 2;
                // Empty input here means an empty container or a trailing comma, so only the
                // newline and bracket are written. For example, "{}" gives "{", a line of two
                // spaces, then "}".
                if (string.IsNullOrEmpty(currentText) == false)
                {
                  PrintPrettyValue(currentText);
                  lastSeperator = string.Empty;
                }
                // IndentLevel was lowered first, so the closer lines up with its opening line.
                rtb.AppendText($"{lastSeperator}\n{m_indents[indentLevel]}{cur}");
                lastSeperator = string.Empty;
                currentText = string.Empty;
              }
              else
              {
                lastSeperator += cur;
                currentText += cur;
              }
              break;
            }
          // Outside a string, a comma ends the pending value and clears the string flag. Inside a
          // string, it is kept as text.
          case ',':
            {
              if (isString == true)
              {
                lastSeperator += cur;
                currentText += cur;
                break;
              }
              if (string.IsNullOrEmpty(currentText) == false)
              {
                PrintPrettyValue(currentText);
              }
              rtb.AppendText($"{cur}\n{m_indents[indentLevel]}");
              lastSeperator = string.Empty;
              currentText = string.Empty;
              isString = false;
              break;
            }
          case ':':
            {
              if (isString == true)
              {
                lastSeperator += cur;
                currentText += cur;
              }
              else
              {
                // Clearing currentText keeps the key from being flushed again as a value. The key,
                // quotes included, is written uncolored.
                currentText = string.Empty;
                rtb.AppendText($"{lastSeperator}{cur}");
                lastSeperator = string.Empty;
              }
              break;
            }
          default:
            {
              if (cur == '\"')
              {
                // Every double quote flips the flag, and the quote itself stays in the buffers, so
                // string values reach PrintPrettyValue quoted.
                isString = !isString;
              }
              currentText += cur;
              lastSeperator += cur;
              break;
            }
        }
      }
    }
    public struct SparkplugBFormatting
    {
      public enum SparkplugBFormattingType
      {
        None,
        Type,
        Datatype,
        Timestamp,
        Name
      }
      public const string search_string_float_value = "\"floatValue\"";
      public const string search_string_type = "\"type\"";
      public const string search_string_datatype = "\"datatype\"";
      public const string search_string_timestamp = "\"timestamp\"";
      public const string search_string_name = "\"name\"";

      /// <summary>
      /// Matches only after trimming, with the quotes included, so the text before a colon must be
      /// exactly "name", "type", "datatype" or "timestamp". Anything else gives None.
      /// </summary>
      public static SparkplugBFormattingType FindType(string line)
      {
        switch(line.Trim())
        {
          case search_string_name:
            {
              return SparkplugBFormattingType.Name;
            }
          case search_string_type:
            {
              return SparkplugBFormattingType.Type;
            }
          case search_string_datatype:
            {
              return SparkplugBFormattingType.Datatype;
            }
          case search_string_timestamp:
            {
              return SparkplugBFormattingType.Timestamp;
            }
        }
        return SparkplugBFormattingType.None;
      }

      /// <summary>
      /// Type and Datatype codes that parse as uint become type names. Timestamps that parse as
      /// ulong become formatted times. Failed parses and every other type return the value
      /// unchanged.
      /// </summary>
      public static string Format(SparkplugBFormattingType type, string value)
      {
        switch (type)
        {
          case SparkplugBFormattingType.Type:
          case SparkplugBFormattingType.Datatype:
            {
              if (uint.TryParse(value, out uint type_value))
              {
                return GetDataType(type_value);
              }
            }
            break;
          case SparkplugBFormattingType.Timestamp:
            {
              if (ulong.TryParse(value, out ulong timestamp))
              {
                return FormatDateTime(ParsePayloadTimestamp(timestamp));
              }
            }
            break;
        }
        return value;
      }

      private static string FormatDateTime(DateTime time)
      {
        // Gives the local date and time plus the UTC time, wrapped in quotes so it reads like a
        // JSON string.
        return $"\"{time.ToLocalTime().ToString("yyyy-MM-dd")} at {time.ToLocalTime().ToString("HH:mm:ss.fff")} ({time.ToString("HH:mm:ss.fff")} UTC)\"";
      }

      private static System.DateTime _start_date_ = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);

      private static DateTime ParsePayloadTimestamp(ulong value)
      {
        // The value is milliseconds since the Unix epoch in UTC.
        return _start_date_.AddMilliseconds(value);
      }


      /// <summary>
      /// Codes 1 to 13 map to names, for example 3 gives "Int32". Zero and unknown codes fall back
      /// to "String".
      /// </summary>
      private static string GetDataType(uint type)
      {
        switch(type)
        {
          case 1: return "Int8";
          case 2: return "Int16";
          case 3: return "Int32";
          case 4: return "Int64";
          case 5: return "UInt8";
          case 6: return "UInt16";
          case 7: return "UInt32";
          case 8: return "UInt64";
          case 9: return "Float";
          case 10: return "Double";
          case 11: return "Boolean";
          case 12: return "String";
          case 13: return "DateTime";
          default: return "String";
        }
      }
    }

    /// <summary>
    /// Works like PrintPrettifyJson, but also keeps the key type in last_type, so flushed values go
    /// through PrintPrettySparkplugB.
    /// </summary>
    private void PrintPrettifySparkplugB(string json)
    {
      rtb.Clear();
      int indentLevel = 0;
      bool isString = false;
      string currentText = string.Empty;
      string lastSeperator = string.Empty;
      // Holds the pending text without spaces or quotes; for example, ` "abc"` gives abc. A flush
      // prefers it over currentText, so string values print unquoted.
      string value = string.Empty;
      SparkplugBFormatting.SparkplugBFormattingType last_type = SparkplugBFormatting.SparkplugBFormattingType.None;
      for (int i = 0; i < json.Length; i++)
      {
        char cur = json[i];

        switch (cur)
        {
          case '{':
            {
              if (isString == false)
              {
                indentLevel += 2;
                if (i > 0)
                {
                  rtb.AppendText(lastSeperator);
                  rtb.AppendText($"{space}{cur}\n{m_indents[indentLevel]}");
                }
                else
                {
                  rtb.AppendText($"{cur}\n{m_indents[indentLevel]}");
                }
                value = string.Empty;
                lastSeperator = string.Empty;
                currentText = string.Empty;
              }
              else
              {
                value += cur;
                lastSeperator += cur;
                currentText += cur;
              }
              break;
            }
          case '[':
            {
              if (isString == false)
              {
                indentLevel += 2;
                if (i > 0)
                {
                  rtb.AppendText(lastSeperator ?? "");
                  rtb.AppendText($"{space}{cur}\n{m_indents[indentLevel]}");
                }
                else
                {
                  rtb.AppendText($"{cur}\n{m_indents[indentLevel]}");
                }
                value = string.Empty;
                lastSeperator = string.Empty;
                currentText = string.Empty;
              }
              else
              {
                value += cur;
                lastSeperator += cur;
                currentText += cur;
              }
              break;
            }
          case ']':
          case '}':
            {
              if (isString == false)
              {
                indentLevel -= 2;
                if (string.IsNullOrEmpty(value) == false)
                {
                  PrintPrettySparkplugB(value, last_type);
                  lastSeperator = string.Empty;
                }
                else if (string.IsNullOrEmpty(currentText) == false)
                {
                  PrintPrettySparkplugB(currentText, last_type);
                  lastSeperator = string.Empty;
                }
                rtb.AppendText($"{lastSeperator}\n{m_indents[indentLevel]}{cur}");
                value = string.Empty;
                lastSeperator = string.Empty;
                currentText = string.Empty;
              }
              else
              {
                value += cur;
                lastSeperator += cur;
                currentText += cur;
              }
              break;
            }
          case ',':
            {
              if (isString == true)
              {
                value += cur;
                lastSeperator += cur;
                currentText += cur;
                break;
              }
              if (string.IsNullOrEmpty(value) == false)
              {
                PrintPrettySparkplugB(value, last_type);
              }
              else if (string.IsNullOrEmpty(currentText) == false)
              {
                PrintPrettySparkplugB(currentText, last_type);
              }
              rtb.AppendText($"{cur}\n{m_indents[indentLevel]}");
              value = string.Empty;
              lastSeperator = string.Empty;
              currentText = string.Empty;
              isString = false;
              break;
            }
          case ':':
            {
              // Runs at every colon, before the string check. The type then stays in force until
              // the next colon, so array elements after a key share that key's type.
              last_type = SparkplugBFormatting.FindType(lastSeperator);
              if (isString == true)
              {
                lastSeperator += cur;
                currentText += cur;
              }
              else
              {
                currentText = string.Empty;
                rtb.AppendText($"{lastSeperator}{cur}");
                lastSeperator = string.Empty;
                value = string.Empty;
              }
              break;
            }
          default:
            {
              // Spaces and quotes are kept out of value but kept in the key and fallback buffers.
              if (cur != ' ')
              {
                if (cur == '\"')
                {
                  isString = !isString;
                }
                else
                {
                  value += cur;
                }
              }
              currentText += cur;
              lastSeperator += cur;
              break;
            }
        }
      }
    }
    /// <summary>
    /// Checks run in order: bool is orange, then ulong, long and decimal are red, and anything else
    /// is green. Negative integers fail ulong and match long; fractions match only decimal.
    /// </summary>
    private void PrintPrettyValue(string value)
    {
      if (bool.TryParse(value, out bool boole))
      {
        AppendColoredText($"{space}{value}", Color.Orange);
      }
      else if (ulong.TryParse(value, out ulong ulon))
      {
        AppendColoredText($"{space}{value}", Color.Red);
      }
      else if (long.TryParse(value, out long lon))
      {
        AppendColoredText($"{space}{value}", Color.Red);
      }
      else if (decimal.TryParse(value, out decimal number))
      {
        AppendColoredText($"{space}{value}", Color.Red);
      }
      else
      {
        AppendColoredText($"{space}{value}", Color.Green);
      }
    }
    /// <summary>
    /// Known keys get their own color, with Type and Datatype text converted first. Other keys fall
    /// through to the plain value coloring.
    /// </summary>
    private void PrintPrettySparkplugB(string value, SparkplugBFormatting.SparkplugBFormattingType type)
    {
      switch (type)
      {
        case SparkplugBFormatting.SparkplugBFormattingType.Type:
        case SparkplugBFormatting.SparkplugBFormattingType.Datatype:
          {
            value = SparkplugBFormatting.Format(type, value);
            AppendColoredText($"{space}{value}", Color.Blue);
            return;
          }
        case SparkplugBFormatting.SparkplugBFormattingType.Timestamp:
          {
            value = SparkplugBFormatting.Format(type, value);
            AppendColoredText($"{space}{value}", Color.SaddleBrown);
            return;
          }
        case SparkplugBFormatting.SparkplugBFormattingType.Name:
          {
            AppendColoredText($"{space}{value}", Color.DarkOrchid);
            return;
          }
      }

      PrintPrettyValue(value);
    }
    public void SetText(string json)
    {
      try
      {
        // Formatting runs between the ControlHelper suspend and resume calls. Resume sits in
        // finally, so it runs even when formatting throws, and the exception is swallowed.
        ControlHelper.SuspendDrawing(rtb);
        if(FormatMode == PrettifyMode.IndentedWithColors)
        {
            PrintPrettifyJson(json);
        }
        else if (FormatMode == PrettifyMode.SparkplugBFormatted)
        {
            PrintPrettifySparkplugB(json);
        }
        else
        {
          // None and Indented both land here and show the input unchanged, with no indenting.
          rtb.Clear();
          rtb.Text = json;
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        ControlHelper.ResumeDrawing(rtb);
      }
    }
    public void SetText(string text, Color color)
    {
      try
      {
        rtb.Clear();
        // Replaces all content with one colored run, with exceptions swallowed.
        AppendColoredText(text, color);
      }
      catch (Exception)
      {
      }
    }
    public void SetError(string error)
    {
      SetText(error, Color.Red);
    }

    /// <summary>
    /// Returns false only for a paint message while PaintText is set. Every other message,
    /// including paints during a colored append, gets a zero Result and true.
    /// </summary>
    public bool AvoidFlicker(ref Message message)
    {
      if (message.Msg == WM_PAINT && PaintText)
      {
        return false;
      }
      message.Result = IntPtr.Zero;
      return true;
    }
  }
}
