/*
 * Drives the calculation-item properties dialog. It fills the item grid and the alias map
 * VirtualDictionary from dropped computers, servers and items, or from an existing virtual item.
 * It resolves identifiers in the typed expression back to those resources and commits the result
 * through delegates and callbacks. Each add path registers a resource in VirtualDictionary under a
 * unique alias before adding a grid row tagged with it, which keeps the dictionary and the rows in
 * step. DisplayVirtualItem clears both and rebuilds them, then loads the expression, options and
 * rate into the controls. OK runs Apply first and closes only if apply_success is still true;
 * Apply branches on DialogMode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RpnParser;
using RpnParser.RpnTokens;
using CommonInterfaces;
using CommonInterfaces.Modals;
using Debugging;
using Resources.InterProcess;

namespace Resources
{
    public partial class VirtualItemProperties : Form
    {
        #region Methods

        /// <summary>
        /// Adds a copy of a dropped item to the alias map and the grid. The caller's object is
        /// never registered, so edits such as alias suffixes or HDA settings stay on the copy.
        /// </summary>
        private void AddItemToListBox(EItem item)
        {
            EItem new_item = item.DeepCopy() as EItem;

            // HDA items need calculation inputs before they can be used. Cancelling that dialog
            // drops the item completely, with nothing added to the map or the grid.
            if (new_item is HDAItem)
            {
                CalculationInput input = new CalculationInput(new_item);
                input.ShowDialog();
                if (input.DialogResult != DialogResult.OK)
                    return;
            }

            // An update rate of 0 means none was set. The number currently in nup_Rate is taken as
            // is, without the time-frame conversion Apply performs.
            if (new_item.Properties.UpdateRate == 0)
            {
                new_item.Properties.UpdateRate = (int)nup_Rate.Value;
            }

            int attempt = 0;

            string alias = "";

            bool incremented;


            // Loops until Add succeeds. An existing alias on the copy is tried first; otherwise
            // the friendly name is used, then the name with " (1)", " (2)" and so on.
            do
            {
                try
                {
                    if (string.IsNullOrEmpty(new_item.Alias))
                    {
                        if (attempt == 0)
                            alias = new_item.UserFriendlyName;
                        else
                            alias = new_item.UserFriendlyName + " (" + attempt + ")"; 
                        new_item.Alias = alias;
                    }
                    // The alias is the key, so a second entry with the same alias makes Add throw
                    // and sends control to the catch block below.
                    VirtualDictionary.Add(new_item.Alias, new_item);

                    incremented = true;
                }

                catch (Exception e)
                {
                    // The same alias with the same browse path means this item is already listed.
                    // The method returns without a new row, so dropping an item twice does not
                    // duplicate it.
                    if (VirtualDictionary.ContainsKey(new_item.Alias) && VirtualDictionary[new_item.Alias].BrowsePath == new_item.BrowsePath)
                    {
                        return;
                    }
                    // A different resource holds the alias, so the next suffix is tried. For
                    // example, "Temp" taken by another path gives "Temp (1)", then "Temp (2)" if
                    // that is also taken. The suffix always builds on the friendly name, even when
                    // the item arrived with its own alias.
                    attempt++;
                    alias = new_item.UserFriendlyName + " (" + attempt + ")";
                    new_item.Alias = alias;
                    incremented = false;
                }
            }
            while (!incremented);

            DataGridViewRow row = new DataGridViewRow();

            // Grid values in column order: alias, computer, server, name, browse path. Virtual
            // items have no server, so both host columns show "N/A".
            object[] array = new object[5];
            array[0] = new_item.Alias;
            if (new_item is EVirtualItem)
            {
                array[1] = "N/A";
                array[2] = "N/A";
            }
            else
            {
                array[1] = new_item.Server.Computer.UserFriendlyName;
                array[2] = new_item.Server.UserFriendlyName;
            }
            array[3] = new_item.UserFriendlyName;
            array[4] = new_item.BrowsePath;
            // .NET leaves out values past the grid's columns; Mono's DataGridViewRow throws on them.
            row.CreateCells(dgv_Items, array.Take(dgv_Items.ColumnCount).ToArray());


            // The row keeps the resource itself in Tag, so code that reads rows can get from a row
            // back to its resource.
            row.Tag = new_item; 

            dgv_Items.Rows.Add(row);
            // Moves the drag-and-drop hint label to the back of the z-order, behind the grid, now
            // that the grid has a row.
            lb_HelpDragDrop.SendToBack();
        }

        /// <summary>
        /// Registers a dropped computer under a unique alias and adds it as a grid row. Unlike
        /// items, the computer object itself is stored, not a copy.
        /// </summary>
        private void AddComputerToListBox(EComputer m_Computer)
        {
            int attempt = 0;

            string alias = "";

            bool incremented = false;


            do
            {
                try
                {
                    if (attempt == 0)
                        alias = m_Computer.UserFriendlyName;
                    else
                        alias = m_Computer.UserFriendlyName + " (" + attempt + ")";


                    // Add runs before the alias is written back, so the computer's Alias only
                    // changes to a key that was actually accepted.
                    VirtualDictionary.Add(alias, m_Computer);
                    m_Computer.Alias = alias;

                    incremented = true;
                }

                catch (Exception e)
                {
                    // In the catch, the alias is taken, so the entry it already maps to is read. A
                    // matching browse path means the same computer is already in the grid, and
                    // nothing more is done.
                    if (VirtualDictionary[alias].BrowsePath == m_Computer.BrowsePath)
                    {
                        return;
                    }
                    attempt++;
                    incremented = false;
                }
            }
            while (!incremented);

            DataGridViewRow row = new DataGridViewRow();

            // A computer has no separate server, so its own name fills the computer, server and
            // name columns.
            object[] array = new object[5];
            array[0] = m_Computer.Alias;
            array[1] = m_Computer.UserFriendlyName;
            array[2] = m_Computer.UserFriendlyName;
            array[3] = m_Computer.UserFriendlyName;
            array[4] = m_Computer.BrowsePath;
            row.CreateCells(dgv_Items, array);


            row.Tag = m_Computer;
            dgv_Items.Rows.Add(row);
            lb_HelpDragDrop.SendToBack();
        }

        /// <summary>
        /// Registers a server under a unique alias and adds a grid row. It can be called from a
        /// background thread.
        /// </summary>
        private void AddServerToListBox(EServer server)
        {
            // Grid and dictionary changes must run on the UI thread. Invoke re-enters this method
            // there and blocks the caller until it finishes.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { AddServerToListBox(server); }));
                return;
            }

            // A MaxUpdateRate of 0 counts as unset and takes the raw nup_Rate number, the same way
            // items do.
            if (server.MaxUpdateRate == 0)
            {
                server.MaxUpdateRate = (int)nup_Rate.Value;
            }

            int attempt = 0;
            string alias = "";
            bool incremented = false;

            do
            {
                try
                {
                    if (attempt == 0)
                        alias = server.UserFriendlyName;
                    else
                        alias = server.UserFriendlyName + " (" + attempt + ")";

                    VirtualDictionary.Add(alias, server);
                    server.Alias = alias;
                    incremented = true;
                }
                catch (Exception e)
                {
                    // A taken alias whose entry has the same browse path is treated as this server
                    // already being listed, and no row is added.
                    if (VirtualDictionary[alias].BrowsePath == server.BrowsePath)
                    {
                        return;
                    }
                    attempt++;
                    incremented = false;
                }
            }
            while (!incremented);

            DataGridViewRow row = new DataGridViewRow();

            object[] array = new object[5];
            array[0] = server.Alias;
            array[1] = server.Computer.UserFriendlyName;
            array[2] = server.UserFriendlyName;
            array[3] = server.UserFriendlyName;
            array[4] = server.BrowsePath;
            row.CreateCells(dgv_Items, array);


            row.Tag = server;
            dgv_Items.Rows.Add(row);
            lb_HelpDragDrop.SendToBack();

        }

        /// <summary>
        /// Resolves one parsed expression token to a registered resource, or null. For HDA function
        /// calls it also writes the requested time range and aggregate onto the stored item.
        /// </summary>
        private Resource CheckForItem(RpnElement token)
        {
            Resource generic_item = null;
            string tokenized_string = token.StrValue;

            // A value starting with '@' loses its first two characters and its last one. For
            // example "@{A1}" becomes "A1".
            if (tokenized_string[0] == '@')
            {
                tokenized_string = tokenized_string.Remove(0, 2);
                tokenized_string = tokenized_string.Remove(tokenized_string.Count() - 1, 1);
            }

            List<string> hda_args = new List<string>();
            string alias = tokenized_string.ToString();
            string identifier = tokenized_string.ToString();
            int start_at = 0;
            int end_at = 0;
            string aggregate = "";
            string label = "";

            // The alias key is the text with every ')' removed. The identifier key keeps them, and
            // the map is tried under both forms below.
            alias = alias.Replace(")", string.Empty);


            if (token.ElementType == ElementType.Function)
            {
                RpnFunction f = token as RpnFunction;
                // Only function tokens carry arguments. Each argument's string value is collected
                // in call order.
                foreach (var arg in f.Args)
                {
                    hda_args.Add(arg.StrValue);
                }
            }

            // Three arguments mean (aggregate, start, end). They are used only if the last two
            // parse as integers; otherwise label stays empty and no HDA settings are applied.
            if (hda_args.Count() == 3)
            {
                if (int.TryParse(hda_args[1], out start_at) && int.TryParse(hda_args[2], out end_at))
                {
                    label = hda_args[0];
                }
            }

            else if (hda_args.Count() == 1)
            {
                aggregate = hda_args[0];
            }

            // The alias form is tried first and the identifier form second. A token that matches
            // neither resolves to null, so Apply simply skips it.
            if (VirtualDictionary.ContainsKey(alias))
            {
                generic_item = VirtualDictionary[alias];

                // The start and end numbers are milliseconds. For example, arguments ("Average",
                // "60000", "0") give a 60-second span ending at 0. The stored item is changed in
                // place.
                if (label != "")
                {
                    (generic_item as HDAItem).CalculatedTimespan = new TimeSpan(0, 0, 0, 0, start_at);
                    (generic_item as HDAItem).CalculatedEndAt = new TimeSpan(0, 0, 0, 0, end_at);

                    // The aggregate is looked up only when the name differs from the current one.
                    // The search runs over the aggregates the connected HDA server reports and
                    // ignores case.
                    if ((generic_item as HDAItem).CalculatedAggregate.ToString() != label)
                    {
                        var contains = false;

                        var all_aggregates = ((generic_item as HDAItem).Server.Pointer as Opc.Hda.Server).Aggregates;

                        foreach (Opc.Hda.Aggregate new_aggregate in all_aggregates)
                        {
                            if (new_aggregate.ToString().ToLower() == label.ToLower())
                            {
                                (generic_item as HDAItem).CalculatedAggregate = new_aggregate;
                                contains = true;
                            }
                        }

                        // A requested aggregate the server does not offer makes the whole token
                        // unresolved. The span and end time written above stay on the item.
                        if (!contains)
                            generic_item = null;
                    }
                }


            }

            else if (VirtualDictionary.ContainsKey(identifier))
            {
                // This is the fallback lookup under the unstripped identifier. The same HDA
                // handling as the alias branch follows.
                generic_item = VirtualDictionary[identifier];


                if (label != "")
                {
                    (generic_item as HDAItem).CalculatedTimespan = new TimeSpan(0, 0, 0, 0, start_at);
                    (generic_item as HDAItem).CalculatedEndAt = new TimeSpan(0, 0, 0, 0, end_at);


                    if ((generic_item as HDAItem).CalculatedAggregate.ToString() != label)
                    {
                        var contains = false;

                        var all_aggregates = ((generic_item as HDAItem).Server.Pointer as Opc.Hda.Server).Aggregates;

                        foreach (Opc.Hda.Aggregate new_aggregate in all_aggregates)
                        {
                            if (new_aggregate.ToString().ToLower() == label.ToLower())
                            {
                                (generic_item as HDAItem).CalculatedAggregate = new_aggregate;
                                contains = true;
                            }
                        }

                        if (!contains)
                            generic_item = null;
                    }
                }

            }

            else
                generic_item = null;


            return generic_item;
        }

        /// <summary>
        /// Puts the form into a blank state for a new item. Apply stays disabled until something is
        /// edited.
        /// </summary>
        private void CreateNewVirtualItem(int iUpdateRate)
        {
            tb_Expression.Text = "";
            tb_Name.Text = "";
            nup_Rate.Value = iUpdateRate;
            // Time-frame index 0 is the unit where the rate number is used as is, in milliseconds;
            // 1 is seconds, 2 minutes and 3 hours, as Apply's conversion switch shows.
            cmb_TimeFrameChoice.SelectedIndex = 0;
            cmb_Type.SelectedItem = "String";
            dgv_Items.Rows.Clear();

            rbtn_DoNotCalculate.Checked = false;
            rbtn_DoCalculate.Checked = false;
            btn_Apply.Enabled = false;
            // The placeholder text and the null Tag together mean no output item. Apply reads only
            // the Tag, and only when the checkbox is set.
            tb_OutputItem.Text = "<Drag output item here>";
            tb_OutputItem.Tag = null;
            cb_OutputItem.Checked = false;
        }

        /// <summary>
        /// Loads an existing virtual item into the form, replacing whatever was shown.
        /// </summary>
        private void DisplayVirtualItem(EVirtualItem item)
        {
            // Invoke

            if (dgv_Items.InvokeRequired)
            {
                // When called off the UI thread, the call is marshalled through the grid's Invoke
                // and re-enters this method on the UI thread.
                delVoidVirtualItem method = new delVoidVirtualItem(DisplayVirtualItem);
                dgv_Items.Invoke(method, new
                object[] { item });
                return;
            }

            dgv_Items.Rows.Clear();

            // The map is cleared together with the grid, so aliases from a previously shown item
            // cannot force suffixes onto this item's inputs.
            VirtualDictionary.Clear();

            UpdateGridViewWithItem(item);

            tb_Name.Text = item.UserFriendlyName;
            tb_Expression.Text = item.OriginalExpression;

            // ConvertAndApplyExpression returns its input unchanged in every path. This call is
            // made for its side effect of setting the generator function controls from the
            // expression.
            tb_Expression.Text = ConvertAndApplyExpression(item.OriginalExpression);

            // bCheckQuality drives the "do not calculate" option, and the other radio button is
            // always its opposite.
            rbtn_DoNotCalculate.Checked = item.bCheckQuality;
            rbtn_DoCalculate.Checked = !item.bCheckQuality;

            cmb_Type.SelectedItem = KnownDataTypes.GetKnownDataType(item.Properties.DataType);

            if (item.DestinationItem != null)
            {
                cb_OutputItem.Checked = true;
                tb_OutputItem.Text = item.DestinationItem.UserFriendlyName;
                tb_OutputItem.Tag = item.DestinationItem;
            }

            else
            {
                cb_OutputItem.Checked = false;
                tb_OutputItem.Text = "<Drag output item here>";
                tb_OutputItem.Tag = null;
            }

            // A start value fills the initial-value box. A null start value leaves the checkbox
            // and text box as they were.
            if (item.StartValue != null)
            {
                cb_SetInitialValue.Checked = true;
                tb_SetInitialValue.Text = item.StartValue;
            }
            
            // The stored rate is in milliseconds. When nup_Rate is disabled the rate is treated as
            // 0.
            TimeSpan time = new TimeSpan(0, 0, 0, 0, (nup_Rate.Enabled ? item.Properties.UpdateRate : 0));

            if (!nup_Rate.Enabled)
            {
                nup_Rate.Value = 0;
                cmb_TimeFrameChoice.SelectedIndex = 0;
            }

            else if (time.TotalHours % 1 == 0)
            {

                nup_Rate.Value = (int)time.TotalHours;
                cmb_TimeFrameChoice.SelectedIndex = 3;
            }
            else if (time.TotalMinutes % 1 == 0)
            {

                nup_Rate.Value = (int)time.TotalMinutes;
                cmb_TimeFrameChoice.SelectedIndex = 2;

            }
            else if (time.TotalSeconds % 1 == 0)
            {
                nup_Rate.Value = (int)time.TotalSeconds;
                cmb_TimeFrameChoice.SelectedIndex = 1;
            }
            else
            {
                nup_Rate.Value = item.Properties.UpdateRate;
                cmb_TimeFrameChoice.SelectedIndex = 0;
            }

            // Loading values raises change events, so Apply is disabled again at the end, leaving
            // the freshly shown item unmodified.
            btn_Apply.Enabled = false;
        }

        /// <summary>
        /// Registers each input resource of a virtual item in the map and adds a row for it, in
        /// input order.
        /// </summary>
        public void UpdateGridViewWithItem(EVirtualItem Vitem)
        {
            foreach (Resource r in Vitem.InputItems)
            {

                int attempt = 0;
                string alias = "";
                bool incremented = false;

                do
                {
                    try
                    {
                        // Each input's current alias is tried first, then the alias with " (1)", "
                        // (2)" and so on. There is no same-path check here, so a second input with
                        // the same alias always gets a suffix.
                        if (attempt == 0)
                            alias = r.Alias;
                        else
                            alias = r.Alias + " (" + attempt + ")";

                        VirtualDictionary.Add(alias, r);
                        // The input's Alias is rewritten to the key that was accepted, so the
                        // resource and the map agree.
                        r.Alias = alias;
                        incremented = true;
                    }

                    catch (Exception e)
                    {
                        attempt++;
                        incremented = false;
                    }
                }
                while (!incremented)
                    ;

                DataGridViewRow row = new DataGridViewRow();

                object[] array = new object[5];

                array[0] = r.Alias;
                // Virtual inputs show "N/A" for computer and server and leave the name and path
                // columns empty.
                if (r is EVirtualItem)
                {
                    array[1] = "N/A";
                    array[2] = "N/A";
                }
                else if (r is EServer)
                {
                    array[1] = (r as EServer).Computer.UserFriendlyName;
                    array[2] = (r as EServer).UserFriendlyName;
                    array[3] = r.UserFriendlyName;
                    array[4] = r.BrowsePath;
                }
                else if (r is EComputer)
                {
                    array[1] = (r as EComputer).UserFriendlyName;
                    array[2] = (r as EComputer).UserFriendlyName;
                    array[3] = r.UserFriendlyName;
                    array[4] = r.BrowsePath;
                }
                else
                {
                    // Any input that is not virtual, a server or a computer is handled as an
                    // EItem, reached through its server and that server's computer.
                    array[1] = (r as EItem).Server.Computer.UserFriendlyName;
                    array[2] = (r as EItem).Server.UserFriendlyName;
                    array[3] = r.UserFriendlyName;
                    array[4] = (r as EItem).BrowsePath;
                }
                row.CreateCells(dgv_Items, array);


                row.Tag = r;

                dgv_Items.Rows.Add(row);
                lb_HelpDragDrop.SendToBack();
            }
        }

        /// <summary>
        /// Inserts Alias("…") or Item("…") at the caret and moves the caret to the end of the
        /// inserted text. For example, text "1+" with the caret at 2 and identifier X becomes
        /// 1+Item("X"), with the caret at 11.
        /// </summary>
        private void InsertIdentifier(string identifier, bool use_alias = false)
        {
            if (use_alias)
            {
                string executed_string = "Alias(\"" + identifier + "\")";

                int cursor = tb_Expression.SelectionStart;
                tb_Expression.Text = tb_Expression.Text.Insert(cursor, executed_string);
                tb_Expression.SelectionStart = cursor + executed_string.Length;

                tb_Expression.Focus();
                tb_Expression.Select();
            }

            else
            {

                string executed_string = "Item(\"" + identifier + "\")";

                int cursor = tb_Expression.SelectionStart;
                tb_Expression.Text = tb_Expression.Text.Insert(cursor, executed_string);
                tb_Expression.SelectionStart = cursor + executed_string.Length;

                tb_Expression.Focus();
                tb_Expression.Select();
            }
        }

        /// <summary>
        /// Builds the expression box's suggestion list from the current inputs and aliases.
        /// </summary>
        private void SetAutoCompleteMode()
        {
            try
            {
                AutoCompleteStringCollection autocomplete_strings = new AutoCompleteStringCollection();

                foreach (Resource input in InputItems)
                {
                    EItem input_item = input as EItem;

                    if (input_item != null)
                    {
                        // Item inputs are offered both bare and wrapped as Item(identifier),
                        // without quotes. Other resources are offered by their original name.
                        var identifier = CsvCalculationFile.GetCalculationIdentifier(input_item);
                        autocomplete_strings.Add(identifier); // item name (e.g. ITEM1)
                        autocomplete_strings.Add($"Item({identifier})"); // autocomplete with Item(name)
                    }
                    else
                    {
                        autocomplete_strings.Add(input.GetOriginalName);
                    }
                }

                // Aliases are added as plain strings, after the input-based entries.
                foreach (string alias in InputAliases)
                {
                    autocomplete_strings.Add(alias);
                }


                tb_Expression.AutoCompleteCustomSource = autocomplete_strings;
                tb_Expression.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                tb_Expression.AutoCompleteSource = AutoCompleteSource.CustomSource;

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Places this form's top-left corner at the centre of the given form. It does not centre
        /// this form's own area.
        /// </summary>
        public void CenterLocation(Form form)
        {
            SetLocation(form.Location.X + (form.Width / 2), form.Location.Y + (form.Height / 2));
        }

        public void SetLocation(int x, int y)
        {
            SetLocation(new Point(x, y));
        }

        public void SetLocation(Point point)
        {
            this.Location = point;
        }

        /// <summary>
        /// Looks at the outermost call of a generator expression and copies its arguments into the
        /// function controls. For example, Ramp(1000,0,100,5) sets scan rate 1000, range 0 to 100
        /// and change amount 5.
        /// </summary>
        private string ConvertAndApplyExpression(string expression)
        {
            try
            {
                if (string.IsNullOrEmpty(expression))
                {
                    return expression;
                }

                // The outermost function of a parsed RPN expression is its last token, so only
                // that token is examined. The empty list means no aliases are known to the parser
                // here.
                var tokens = Parser.ParseExpression(new MathParser(), expression, new List<string>());

                if (tokens.LastOrDefault().ElementType != ElementType.Function)
                {
                    return expression;
                }

                RpnFunction function = (RpnFunction)tokens.LastOrDefault();
                // Names are compared in lower case. A function not in this list leaves the
                // controls untouched.
                switch (function?.Name.ToLower())
                {
                    case "ramp":
                        ApplyRampExpression(function);
                        break;

                    case "random":
                        ApplyRandomExpression(function);
                        break;

                    case "sine":
                        ApplySineExpression(function);
                        break;

                    case "cosine":
                        ApplyCosineExpression(function);
                        break;

                    case "user":
                        ApplyArrayExpression(function);
                        break;
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return expression;
        }

        /// <summary>
        /// Three arguments mean (scan rate, min, max). Any other count of two or more uses the
        /// first two as (min, max) and leaves the scan rate as it was.
        /// </summary>
        private void ApplyRandomExpression(RpnFunction function)
        {
            if (function.ArgCount < 2) { return; }
            ApplyFunction(Functions.Random);
            if (function.ArgCount == 3)
            {
                // Each argument is wrapped as an operand to read its number, and the int cast
                // drops any fraction. For example, 2.9 becomes 2.
                ApplyScanRate((int)new RpnOperand(function.Args[0]).NumValue);
                ApplyMinimumRange((int)new RpnOperand(function.Args[1]).NumValue);
                ApplyMaximumRange((int)new RpnOperand(function.Args[2]).NumValue);
            }
            else
            {
                ApplyMinimumRange((int)new RpnOperand(function.Args[0]).NumValue);
                ApplyMaximumRange((int)new RpnOperand(function.Args[1]).NumValue);
            }
        }

        /// <summary>
        /// Ramp needs at least four arguments: scan rate, min, max and change amount. With fewer,
        /// nothing is changed, not even the selected function.
        /// </summary>
        private void ApplyRampExpression(RpnFunction function)
        {
            try
            {
                if (function.ArgCount < 4) { return; }
                ApplyFunction(Functions.Ramp);
                ApplyScanRate((int)new RpnOperand(function.Args[0]).NumValue);
                ApplyMinimumRange((int)new RpnOperand(function.Args[1]).NumValue);
                ApplyMaximumRange((int)new RpnOperand(function.Args[2]).NumValue);
                ApplyChangeAmount((int)new RpnOperand(function.Args[3]).NumValue);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Sine takes scan rate, min, max and a period in this order, and needs at least four
        /// arguments.
        /// </summary>
        private void ApplySineExpression(RpnFunction function)
        {
            try
            {
                if (function.ArgCount < 4) { return; }
                ApplyFunction(Functions.Sine);
                ApplyScanRate((int)new RpnOperand(function.Args[0]).NumValue);
                ApplyMinimumRange((int)new RpnOperand(function.Args[1]).NumValue);
                ApplyMaximumRange((int)new RpnOperand(function.Args[2]).NumValue);
                ApplyTimePeriod((int)new RpnOperand(function.Args[3]).NumValue);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Cosine reads its arguments the same way as Sine.
        /// </summary>
        private void ApplyCosineExpression(RpnFunction function)
        {
            try
            {
                if (function.ArgCount < 4) { return; }
                ApplyFunction(Functions.Cosine);
                ApplyScanRate((int)new RpnOperand(function.Args[0]).NumValue);
                ApplyMinimumRange((int)new RpnOperand(function.Args[1]).NumValue);
                ApplyMaximumRange((int)new RpnOperand(function.Args[2]).NumValue);
                ApplyTimePeriod((int)new RpnOperand(function.Args[3]).NumValue);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// A user array only selects the Array function and reads no arguments.
        /// </summary>
        private void ApplyArrayExpression(RpnFunction function)
        {
            try
            {
                ApplyFunction(Functions.Array);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// The function is added to the combo box first if missing, so the selection below has an
        /// entry to select.
        /// </summary>
        private void ApplyFunction(Functions function)
        {
            if (!cmb_Functions.Items.Contains(function))
            {
                cmb_Functions.Items.Add(function);
            }

            cmb_Functions.SelectedItem = function;
        }

        /// <summary>
        /// NumericUpDown.Value throws outside Minimum to Maximum, so the value is clamped first.
        /// For example, with Minimum 100 a rate of 0 becomes 100.
        /// </summary>
        private void ApplyScanRate(int rate)
        {
            nud_ScanRate.Value = rate < nud_ScanRate.Minimum ? nud_ScanRate.Minimum :
                                 rate > nud_ScanRate.Maximum ? nud_ScanRate.Maximum :
                                 rate;
        }

        private void ApplyMinimumRange(int minimum)
        {
            nud_From.Value = minimum < nud_From.Minimum ? nud_From.Minimum :
                             minimum > nud_From.Maximum ? nud_From.Maximum :
                             minimum;
        }

        private void ApplyMaximumRange(int maximum)
        {
            nud_To.Value = maximum < nud_To.Minimum ? nud_To.Minimum :
                           maximum > nud_To.Maximum ? nud_To.Maximum :
                           maximum;
        }

        /// <summary>
        /// Selecting this radio button makes change amount the active ramp mode before its value is
        /// set.
        /// </summary>
        private void ApplyChangeAmount(int amount)
        {
            rbtn_ChangeAmount.Checked = true;
            nud_ChangeAmount.Value = amount < nud_ChangeAmount.Minimum ? nud_ChangeAmount.Minimum :
                                     amount > nud_ChangeAmount.Maximum ? nud_ChangeAmount.Maximum :
                                     amount;
        }

        /// <summary>
        /// Selecting this radio button makes time period the active mode before its value is set.
        /// </summary>
        private void ApplyTimePeriod(int period)
        {
            rbtn_TimePeriod.Checked = true;
            nud_TimePeriod.Value = period < nud_TimePeriod.Minimum ? nud_TimePeriod.Minimum :
                                   period > nud_TimePeriod.Maximum ? nud_TimePeriod.Maximum :
                                   period;
        }


        #endregion


        #region Events

        /// <summary>
        /// Runs Apply first and closes with OK only if it succeeded. Otherwise both buttons are
        /// re-enabled so the user can correct the input.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Disabling OK at once stops a second click from starting another apply while this one
            // runs.
            btn_ok.Enabled = false;
            called_from_ok_button = true;
            // Apply runs only while its button is enabled. If it is disabled, the last value of
            // apply_success decides whether the dialog closes.
            if (btn_Apply.Enabled)
            {
                // In create mode the handler is called directly. In other modes it is raised
                // through the button with PerformClick.
                if (DialogMode == VirtualItemProperties.CalculationDialogMode.CreateMode)
                {
                    btn_Apply_Click(sender, e);
                }
                else
                {
                    btn_Apply.PerformClick();
                }

            }

            if (apply_success)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                btn_Apply.Enabled = true;
                btn_ok.Enabled = true;
            }
        }

        /// <summary>
        /// Validates the name, resolves the expression to resources, converts the rate, then
        /// creates, updates or checks the item through the delegates before building the
        /// calculation record.
        /// </summary>
        private void btn_Apply_ClickOld(object sender, EventArgs e)
        {
            try
            {
                apply_success = true;
                // An empty name stops the apply with a message. An empty expression alone gets
                // past this check.
                if (tb_Name.Text.Trim() == "" || tb_Expression.Text.Trim() == "")
                {
                    if (tb_Name.Text.Trim() == "")
                    {
                        CustomMessageBox.CustomShowDialog("Calculation Item name cannot be empty. Please provide a name for this Calculation Item.", "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Stop, null, null, 340);
                        tb_Name.Focus();
                        apply_success = false;
                        return;
                    }
                }

                CustomProgressBar progress_bar = null;

                // The progress bar is shown only if at least one of these holds: edit mode, a
                // hidden Apply button, or any delegate or virtual server set.
                if (!EditCalculationItemMode && btn_Apply.Visible && delisCalculationAlreadyInListView == null && _virtualserver == null && delCreateVirtualItem == null)
                {
                }
                else
                {
                    progress_bar = new CustomProgressBar();
                    progress_bar.StatusText = "Creating Calculation Item...";
                    progress_bar.ButtonsVisible(false);
                    progress_bar.Text = "Creating Calculation Item...";
                    progress_bar.SetLocation(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);
                    progress_bar.SetStyle(ProgressBarStyle.Marquee);
                    progress_bar.SetLabel("Attempting to create calculation item \"" + ItemName + "\"...");
                    progress_bar.TopMost = true;
                    this.TopMost = false;
                    // The bar runs ShowDialog on its own STA thread, so it keeps animating while
                    // this handler blocks the UI thread.
                    Thread pb_thread = new Thread(() => { progress_bar.ShowDialog(); });
                    pb_thread.SetApartmentState(ApartmentState.STA);
                    pb_thread.Start();
                }

                List<RpnElement> tokens = new List<RpnElement>();

                try
                {
                    ITokeniser tokeniser = new MathParser();
                    var list_of_aliases = new List<string>();

                    // The aliases of all registered resources are passed to the parser, so it can
                    // recognise alias names as identifiers.
                    foreach (var item in VirtualDictionary.Values.ToList())
                    {
                        list_of_aliases.Add(item.Alias);
                    }

                    tokens = Parser.ParseExpression(tokeniser, tb_Expression.Text, list_of_aliases);

                    // Identifier, function and operand tokens are each resolved through
                    // CheckForItem. Resolved resources are appended to ListToCreate, and
                    // unresolved ones are skipped.
                    foreach (RpnElement token in tokens)
                    {

                        if (token.ElementType == ElementType.Identifier)
                        {
                            var checked_item = CheckForItem(token);
                            if (checked_item != null)
                                ListToCreate.Add(checked_item);
                        }

                        else if (token.ElementType == ElementType.Function)
                        {
                            var new_item = CheckForItem(token);
                            if (new_item != null)
                                ListToCreate.Add(new_item);
                        }

                        else if (token.ElementType == ElementType.Operand)
                        {
                            var new_item = CheckForItem(token);
                            if (new_item != null)
                                ListToCreate.Add(new_item);
                        }
                    }


                }
                catch (Exception exc)
                {

                    // A parse failure is swallowed. Whatever tokens and resources were collected
                    // before it are used as they are.
                    string message = exc.Message;
                }




                btn_Apply.Enabled = false;
                int iUpdateRate = (int)nup_Rate.Value;

                // Converts the rate to milliseconds from the chosen unit. For example, 5 with
                // index 2 gives 300000, and index 0 leaves the number unchanged.
                switch (cmb_TimeFrameChoice.SelectedIndex)
                {
                    case 0:
                        break;
                    case 1:
                        iUpdateRate = (int)new TimeSpan(0, 0, 0, iUpdateRate, 0).TotalMilliseconds;
                        break;
                    case 2:
                        iUpdateRate = (int)new TimeSpan(0, 0, iUpdateRate, 0, 0).TotalMilliseconds;
                        break;
                    case 3:
                        iUpdateRate = (int)new TimeSpan(0, iUpdateRate, 0, 0, 0).TotalMilliseconds;
                        break;
                }

                EItem destination_item = null;

                // The output item is used only when the checkbox is set and the Tag holds an
                // EItem; otherwise there is no destination.
                if (cb_OutputItem.Checked)
                {
                    if (tb_OutputItem.Tag != null)
                    {
                        destination_item = tb_OutputItem.Tag as EItem;
                    }
                }




                // A new item, or an existing one whose name was changed, needs the duplicate-name
                // check. An unchanged existing name skips it.
                bool Name_Already_In_Use = bNewItem;
                if (Name_Already_In_Use == false)
                {
                    if (CurrentItemInForm.UserFriendlyName != tb_Name.Text)
                    {
                        Name_Already_In_Use = true;
                    }
                }

                if (EditCalculationItemMode == false)
                {

                    if (Name_Already_In_Use && delisCalculationAlreadyInListView != null && delisCalculationAlreadyInListView(_virtualserver, tb_Name.Text, ListToCreate, destination_item, tb_Expression.Text, true))
                    {
                        CustomMessageBox.CustomShowDialog("The Virtual item name \"" + tb_Name.Text + "\" is already in use. Please provide a unique name for this virtual item.", "OPC Expert", MessageBoxButtons.OK);
                        tb_Name.Focus();
                        return;
                    }

                    // With no virtual server and no creation delegate, the dialog only reports OK
                    // and leaves creation to its caller.
                    if (_virtualserver == null && delCreateVirtualItem == null)
                    {
                        this.DialogResult = DialogResult.OK;
                    }
                    else if (bNewItem)
                    {
                        string initial_value = cb_SetInitialValue.Checked ? tb_SetInitialValue.Text : null;
                        // The type combo holds short type names, so "Int32" resolves to
                        // System.Int32. A null creator leaves CurrentItemInForm null and the title
                        // unchanged.
                        CurrentItemInForm = delCreateVirtualItem?.Invoke(_virtualserver, true, System.Type.GetType("System." + cmb_Type.SelectedItem.ToString()), destination_item, ListToCreate, tb_Name.Text, tb_Expression.Text, initial_value, iUpdateRate, rbtn_DoNotCalculate.Checked, false, cb_CheckLastWrittenValue.Checked);
                        if (CurrentItemInForm != null)
                            this.Text = CurrentItemInForm.UserFriendlyName;
                    }
                    else
                    {
                        UpdateVirtualItem(ListToCreate, tokens);
                    }

                    // After a successful create or update, the item is no longer new, and any
                    // input servers that are disconnected are connected unless subscribing is
                    // turned off.
                    if (CurrentItemInForm != null && bDontSubscribe == false)
                    {
                        bNewItem = false;

                        foreach (var r in ListToCreate)
                        {
                            var server = r as EServer;
                            if (server != null)
                            {
                                if (!server.Connected)
                                {
                                    server.Connect();
                                }
                            }
                        }

                    }
                }

                // A name already used in the calculation list ends the apply. The bar is closed,
                // the error is shown on its own STA thread, and a 2-second tooltip marks the name
                // box.
                if (CheckForExistingCalculation != null && CheckForExistingCalculation(ItemName))
                {
                    try
                    {
                        progress_bar?.Close();
                    }
                    catch (Exception ex) { }
                    var message = "The Calcuation item name \"" + ItemName + "\" is already in use. Please provide a unique name for this calculation item.";
                    Thread show_error_thread = new Thread(() => {
                        CustomMessageBox.CustomShowDialog(message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop, this, null, 340);
                    });
                    show_error_thread.SetApartmentState(ApartmentState.STA);
                    show_error_thread.Start();
                    toolTip1.Show("This item name already exists", tb_Name, 2000);
                    tb_Name.Focus();
                    apply_success = false;
                    return;
                }

                if (EditCalculationItemMode)
                {
                    ApplyCalculationEdit?.Invoke();
                }
                else
                {

                    // Newlines are removed before the item IDs are extracted, so the stored
                    // expression is a single line.
                    string expression = Expression.Replace(System.Environment.NewLine, string.Empty);
                    var identifiers = EVirtualItem.ReturnItemIDsFromExpression(expression);

                    AddInputItems(identifiers.ToList(), progress_bar);

                    List<Resource> input_items = new List<Resource>();

                    // Each identifier is matched against the inputs by calculation identifier, and
                    // no input is taken twice. The list follows identifier order.
                    foreach (string identifier in identifiers)
                    {
                        foreach (var input_item in InputItems)
                        {
                            if (input_items.Contains(input_item))
                            {
                                continue;
                            }

                            if (CsvCalculationFile.GetCalculationIdentifier(input_item) == identifier)
                            {
                                input_items.Add(input_item);
                            }
                        }
                    }

                    // If any identifier has no matching input, the list is emptied instead of
                    // passing a partial one.
                    if (input_items.Count != identifiers.Count)
                    {
                        // directly cancel to prevent crash
                        input_items = new List<Resource>();
                    }

                    AddCalculation?.Invoke(input_items,
                        CsvCalculationFile.Create(
                            ItemName,
                            expression,
                            DataType,
                            UpdateRate,
                            null)
                        );
                }

                if (bDontSubscribe)
                {
                    this.Close();
                }

                // Close is called only after the bar's window handle exists, polling every 100 ms,
                // since the other thread may not have shown the bar yet.
                if (progress_bar != null)
                {
                    progress_bar.SetMax();
                    while (!progress_bar.IsHandleCreated)
                    {
                        Thread.Sleep(100);
                    }
                    progress_bar.Close();
                }

                // In UA edit mode the edited item is read back from its server after applying.
                if (_UAItemEditMode != null)
                {
                    _UAItemEditMode.Server.ReadItems(new List<EItem> { _UAItemEditMode });
                }
                if (!EditCalculationItemMode)
                    this.Close();
            }
            catch (Exception exc)
            {
                // Any failure is logged with the form's Name. apply_success keeps whatever value
                // it had at that point.
                LogTrace.WriteError(String.Format("An error occurred while creating the calculation item \"{0}\". Error: {1}", this.Name, exc));
            }
        }

        /// <summary>
        /// Commits the dialog according to DialogMode. apply_success starts true each time, so OK
        /// can tell whether this call failed.
        /// </summary>
        private void btn_Apply_Click(object sender, EventArgs e)
        {
            try
            {
                apply_success = true;
                switch (DialogMode)
                {
                    case VirtualItemProperties.CalculationDialogMode.CreateMode:

                        if (!NameValidationCheck())
                        {
                            return;
                        }

                        // Create and edit both show a progress bar before the existence check, so
                        // a slow lookup still gives feedback.
                        CustomProgressBar progress_bar = CreateProgressBar(out Thread progress_bar_thread);

                        if (DoesItemExistInCalculationBranch(progress_bar))
                        {
                            return;
                        }

                        // Apply is disabled before the calculation is created, so a second click
                        // cannot start a duplicate.
                        btn_Apply.Enabled = false;

                        CreateCalculation(progress_bar);

                        CloseProgressBar(progress_bar);
                        break;

                    case VirtualItemProperties.CalculationDialogMode.EditMode:

                        if (!NameValidationCheck())
                        {
                            return;
                        }

                        CustomProgressBar progress_bar_edit = CreateProgressBar(out Thread progress_bar_thread_edit);

                        if (DoesItemExistInCalculationBranch(progress_bar_edit))
                        {
                            return;
                        }

                        btn_Apply.Enabled = false;

                        ApplyCalculationEdit?.Invoke();

                        CloseProgressBar(progress_bar_edit);
                        break;

                    // Bridge and bidirectional modes create nothing. They collect the resources
                    // into ListToCreate for the caller and set DialogResult to OK, which closes
                    // the form when it was opened with ShowDialog.
                    case VirtualItemProperties.CalculationDialogMode.BridgeMode:
                        btn_Apply.Enabled = false;
                        ListToCreate = GetListToCreate();
                        DialogResult = DialogResult.OK;
                        break;

                    case VirtualItemProperties.CalculationDialogMode.BidirectionalMode:
                        btn_Apply.Enabled = false;
                        ListToCreate = GetListToCreate();
                        DialogResult = DialogResult.OK;
                        break;
                }
            }
            catch (Exception exc)
            {
                // Exceptions from any mode are logged and not rethrown. The dialog stays open
                // unless an earlier step already closed it.
                LogTrace.WriteError(String.Format("An error occurred while editing the calculation item \"{0}\". Error: {1}", this.Name, exc));
            }
        }

        #endregion
    }
}
