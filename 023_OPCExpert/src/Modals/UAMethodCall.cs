/*
 * Lets the user call a UA method. The method's child nodes are browsed and read: the first child's
 * value fills an editable grid of input arguments, and the second's fills a list of output
 * arguments. Calling collects the grid's Value column in row order, passes it to the server, and
 * writes each return value into the matching output row.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using Opc.Ua;
using CommonInterfaces.Modals;
#endregion

namespace OPCExpert.Modals
{
    public partial class UAMethodCall : Form
    {
       private Resources.UAServer m_uaserver;
       private Resources.Resource m_methodobject;
       private Resources.UAItem m_themethod;
        public UAMethodCall(Resources.UAServer uaserver, Resources.Resource methodobject, Resources.UAItem themethod)
        {
            InitializeComponent();

            m_uaserver = uaserver;
            m_methodobject = methodobject;
            m_themethod = themethod;

            PopulateInputArguments();
        }

        private void PopulateInputArguments()
        {
            // The children are used by position: index 0 is taken as the input-argument list and
            // index 1 as the output-argument list.
            var resources = m_themethod.Browse();

            try
            {
                m_uaserver.ReadItems(resources.Cast<Resources.EItem>().ToList());
            }
            catch (Exception ex)
            {
              // A read failure leaves a single row named "Error". Its Value holds the message and
              // its Description the full exception text. btn_Call_Click skips this row, and a
              // double-click can show the text.
              DataGridViewRow messageRow = new DataGridViewRow();

              var rowIndex = dgv_Inputargs.Rows.Add();

              messageRow = dgv_Inputargs.Rows[rowIndex];

              messageRow.SetValues(new object[]{"Error", typeof(string), ex.Message, ex.ToString()});
              messageRow.Cells[2].ValueType = typeof(string);
              return;
            }
            

           if (resources.Count>0&&(resources[0] as Resources.EItem).Properties.Value is System.Collections.IList )
           {
               var args = (resources[0] as Resources.EItem).Properties.Value as System.Collections.IList;
               foreach (ExtensionObject item in args)
                {
                    var arg = item.Body as Argument;
                    DataGridViewRow row = new DataGridViewRow();

                    // DataTypes.GetSystemType maps the argument's UA data type to a .NET type.
                    // Making that the cell's ValueType lets the grid parse typed text into the
                    // type, and a parse failure raises DataError.
                    var dataType=DataTypes.GetSystemType(arg.DataType, new EncodeableFactory());

                   var rowIndex= dgv_Inputargs.Rows.Add();

                    row= dgv_Inputargs.Rows[rowIndex];
                        
                    // The Value cell starts as null, so an input the user never edits is sent as
                    // null.
                    row.SetValues(new object[] { arg.Name, dataType, null, arg.Description.Text });
                    row.Cells[2].ValueType = dataType;
                    
                }
            }
            

            if (resources.Count > 1)
                if ((resources[1] as Resources.EItem).Properties.Value is System.Collections.IList)
                
                {
                    foreach (ExtensionObject item in (resources[1] as Resources.EItem).Properties.Value as System.Collections.IList)
                    {


                        var arg = item.Body as Argument;

                        // Output rows are created in argument order, each with an empty value
                        // column that btn_Call_Click later fills by index.
                        var row = new ListViewItem(arg.Name);
                        row.SubItems.Add("");
                        row.SubItems.Add(arg.Description.Text);

                        lv_Outputargs.Items.Add(row);
                    }
                }
        }

        private void btn_Call_Click(object sender, EventArgs e)
        {
            List<object> args = new List<object>();

            // Arguments follow grid row order, which is the order in which the input arguments
            // were listed.
            foreach (DataGridViewRow row in dgv_Inputargs.Rows)
            {
                if (row.Cells[0].Value is string && (row.Cells[0].Value as string) == "Error")
                {
                    continue;
                }
                object value= row.Cells[2].Value;
                        args.Add(value);
            }

            // When the server is not connected, nothing is sent and nothing is shown.
            if (m_uaserver.Connected)
            {
                try
                {
                    var returnvalues = m_uaserver.CallMethod(m_methodobject, m_themethod, args.ToArray());
                    if(returnvalues!=null)
                    {
                      // Return value i goes into output row i. If the server returns more values
                      // than there are output rows, the index throws and the catch below logs it.
                      for (int i = 0; i < returnvalues.Count; i++)
                      {
                        lv_Outputargs.Items[i].SubItems[1].Text = returnvalues[i].ToString();
                      }
                    }
                      else
                        Debugging.LogTrace.WriteError(string.Format("An error occurred calling the method {0} on the object {1}: {2}", m_themethod.UserFriendlyName, m_methodobject.UserFriendlyName, "The return values are null"));
                        
                }
                catch (Exception cmsex)
                {
                   Debugging.LogTrace.WriteError(string.Format("An error occurred calling the method {0} on the object {1}: {2}", m_themethod.UserFriendlyName, m_methodobject.UserFriendlyName, cmsex.ToString()));                
                }

            }
        }

        private void dgv_Inputargs_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Shows the parse error as the grid's tooltip, for example when "abc" is typed into an
            // Int32 cell. Handling the event keeps the grid from raising its own error dialog.
            tt_tippy.SetToolTip(dgv_Inputargs,e.Exception.Message );
        }

        private void dgv_Inputargs_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
          // Header clicks report an index of -1 and are ignored.
          if (e.RowIndex < 0 || e.ColumnIndex < 0)
            return;
          DataGridViewCell thecell= dgv_Inputargs[e.ColumnIndex, e.RowIndex];
          // Only string values open the message box; this covers the error row's full exception
          // text.
          if (thecell.Value is string)
            CustomMessageBox.CustomShowDialog(thecell.Value as string);

        }


    }
}
