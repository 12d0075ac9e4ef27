#pragma warning disable IDE0130 // Namespace does not match folder structure
namespace Resources.Extensions;
#pragma warning restore IDE0130 // Namespace does not match folder structure

#region Using Directives
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
#endregion

public static class SpecialControlExtensions
{
    #region Public Static Methods
    /// <summary>
    ///      Use the following code to check a radio button without raising the event
    /// </summary>
    /// <param name="button"></param>
    /// <param name="check"></param>
    public static void CheckWithoutRaisingEvent(this RadioButton button, bool check)
    {
        // Reads the private static key under which RadioButton stores its CheckedChanged handlers
        // (Mono's Windows Forms names it CheckedChangedEvent).
        FieldInfo fi = typeof(RadioButton).GetField("EVENT_CHECKEDCHANGED", BindingFlags.NonPublic | BindingFlags.Static) ??
                       typeof(RadioButton).GetField("CheckedChangedEvent", BindingFlags.NonPublic | BindingFlags.Static);

        object eventChecked = fi.GetValue(null);
        PropertyInfo pi = typeof(Component).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic);

        EventHandlerList eventhandlers = (EventHandlerList)pi.GetValue(button, null);
        // Takes the combined delegate stored under that key; it may be null when no handler is
        // attached.
        Delegate clickHandler = eventhandlers[eventChecked];
        eventhandlers.RemoveHandler(eventChecked, clickHandler);
        eventhandlers = (EventHandlerList)pi.GetValue(button, null);

        // The handler is detached only around this assignment, so any code reacting to
        // CheckedChanged does not run for this change.
        button.Checked = check;

        // Re-attaches the same delegate so later user clicks still raise the event.
        eventhandlers.AddHandler(eventChecked, clickHandler);
    }

    public static void EnableWithoutRaisingEvent(this Control control, bool enabled)
    {
        // Same technique as CheckWithoutRaisingEvent, but for the EnabledChanged key on Control.
        FieldInfo fi = typeof(Control).GetField("EventEnabled", BindingFlags.NonPublic | BindingFlags.Static)
            ?? typeof(Control).GetField("EnabledChangedEvent", BindingFlags.NonPublic | BindingFlags.Static);

        object eventChecked = fi.GetValue(null);
        PropertyInfo pi = typeof(Component).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic);

        EventHandlerList eventhandlers = (EventHandlerList)pi.GetValue(control, null);
        Delegate clickHandler = eventhandlers[eventChecked];
        eventhandlers.RemoveHandler(eventChecked, clickHandler);
        eventhandlers = (EventHandlerList)pi.GetValue(control, null);

        control.Enabled = enabled;

        eventhandlers.AddHandler(eventChecked, clickHandler);
    }
    /// <summary>
    ///      This extension provides a place holder feature for text boxes. The place holder text is shown when the text box is empty.
    /// </summary>
    /// <param name="textbox"></param>
    /// <param name="placeholder"></param>
    public static void SetPlaceHolderFeature(this TextBox textbox, string placeholder)
    {
        // The placeholder is kept in Tag; RemoveText, AddText and GetTextNotPlaceHolder recognise
        // it only while Tag holds a string.
        textbox.Tag = placeholder;
        if (string.IsNullOrEmpty(textbox.Text))
        {
            textbox.ForeColor = System.Drawing.Color.Gray;
            textbox.Text = placeholder;
        }
        // Calling this twice on one text box subscribes both handlers twice.
        textbox.GotFocus += RemoveText;
        textbox.LostFocus += AddText;
    }

    public static void RemoveText(object sender, EventArgs e)
    {
        if (sender is TextBox textbox)
        {
            if (textbox.Tag is string placeholder)
            {
                // Only clears text that exactly equals the placeholder, so typed text matching it
                // is also cleared on focus.
                if (textbox.Text == placeholder)
                {
                    textbox.ForeColor = System.Drawing.Color.Black;
                    textbox.Text = "";
                }
            }
        }
    }

    public static void AddText(object sender, EventArgs e)
    {
        if (sender is TextBox textbox)
        {
            // Whitespace-only text also counts as empty here, unlike the IsNullOrEmpty check used
            // when the feature is first set.
            if (textbox.Tag is string placeholder && string.IsNullOrWhiteSpace(textbox.Text))
            {
                textbox.ForeColor = System.Drawing.Color.Gray;
                textbox.Text = placeholder;
            }
        }
    }

    /// <summary>
    ///     This extension will return the text of the textbox, but if the text is the placeholder text, it will return an empty string.
    /// </summary>
    /// <param name="textbox"></param>
    /// <returns></returns>
    public static string GetTextNotPlaceHolder(this TextBox textbox)
    {
        if (textbox.Tag is string placeholder)
        {
            if (textbox.Text == placeholder)
            {
                return string.Empty;
            }
        }
        return textbox.Text;
    }
    #endregion
}
