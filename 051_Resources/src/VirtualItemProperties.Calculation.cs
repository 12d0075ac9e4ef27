/*
 * Handles the calculation branch of the item properties form: a name check that reports a clash to
 * the user, and a creation step that turns the entered expression into a calculation.
 * CreateCalculation matches each resource named in the expression to an input item by calculation
 * identifier and passes both to the AddCalculation callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Resources.InterProcess;
using CommonInterfaces.Modals;

namespace Resources
{
    public partial class VirtualItemProperties : Form
    {
        private bool DoesItemExistInCalculationBranch(CustomProgressBar progress_bar)
        {
            // When no check callback is set, the name is treated as free and false is returned.
            if (CheckForExistingCalculation != null)
            {
                if (CheckForExistingCalculation(ItemName))
                {
                    try
                    {
                        progress_bar?.Close();
                    }
                    catch (Exception) { }

                    String message = $"The Calcuation item name \"{ItemName}\" is already in use. Please provide a unique name for this calculation item.";

                    // The dialog runs on its own STA thread, so this method returns true at once
                    // without waiting for the user to close it.
                    Thread t = new Thread(() =>  CustomMessageBox.CustomShowDialog(message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error, this, null, 340) );
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();

                    toolTip1.Show("This item name already exists", tb_Name, 2000);

                    tb_Name.Focus();

                    apply_success = false;
                    return true;
                }
            }
            return false;
        }


        private void CreateCalculation(CustomProgressBar progress_bar)
        {
            String expression = Expression.Replace(Environment.NewLine, string.Empty);

            List<String> item_qualifiers = EVirtualItem.ReturnItemIDsFromExpression(expression);

            AddInputItems(item_qualifiers.ToList(), progress_bar);
            List<Resource> selected_items = new List<Resource>();
            foreach (String qualifier in item_qualifiers)
            {
                foreach (Resource rc in InputItems)
                {
                    // Skipping resources already chosen keeps one resource per qualifier, so a
                    // repeated qualifier finds no free match.
                    if (selected_items.Contains(rc))
                        continue;
                    if (CsvCalculationFile.GetCalculationIdentifier(rc) == qualifier)
                    {
                        selected_items.Add(rc);
                        continue;
                    }
                }
            }
            // Any unmatched qualifier empties the list, so the callback gets every input or none;
            // three qualifiers with two matches gives an empty list.
            if (!(selected_items.Count == item_qualifiers.Count))
            {
                selected_items = new List<Resource>();
            }
            AddCalculation?.Invoke(selected_items, CsvCalculationFile.Create(ItemName, expression, DataType, UpdateRate, null));

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
