/*
 * Treats one SQL Server database as a browsable branch under a SQL server resource and keeps one
 * connection to it, built from the server's computer path, the instance name and this database's
 * name. Browse reads the OPCConfig table, which names a table and a column of tag points, and
 * builds item names from those points with a prefix, suffix and delimiter. If that yields no new
 * items, it lists the database's base tables instead. Every item found is added to Items and
 * shares the same connection. The archive methods create the setup, servers, alias and data
 * tables, and insert server and alias rows, which are retried with numbered aliases on two
 * specific SQL error numbers. These methods use DBConnection without opening it, so Connect or
 * Browse must run first, and CreateTable reads TableChoice, which only SetUpTableOptions changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Opc;
using Opc.Da;
using System.Data;
using System.Data.SqlClient;
using Debugging;
using System.Windows.Forms;
namespace Resources
{
    [Serializable]
    public class EDBTable : EBranch
    {

        /// <summary>
        /// Chooses how CreateTable names and shapes data tables: one shared table, one per server
        /// alias, one per update rate (OnePerGroup), or one per item alias.
        /// </summary>
        public enum TableChoices
        {
            OneForEverything,
            OnePerServer,
            OnePerGroup,
            OnePerItem

        };
        /// <summary>
        /// Not serialized, so it is null after deserialization; Browse reconnects when it finds it
        /// null or not open.
        /// </summary>
        [NonSerialized]
        public SqlConnection DBConnection=null;
        /// <summary>
        /// Servers already written by AddRowToServersTable, so each server, as judged by Contains,
        /// gets at most one insert attempt per instance.
        /// </summary>
        private List<EServer> ListofServers = new List<EServer>();
        private TableChoices m_TableChoice;
        public string ConnectionString;
        public string TableName;
        /// <summary>
        /// Table name used when TableChoice is OneForEverything.
        /// </summary>
        public string OneMainTable = "MainTable";
        /// <summary>
        /// Assignments through this property are discarded; the value changes only through
        /// SetUpTableOptions, and it defaults to OneForEverything, the first enum member.
        /// </summary>
        public TableChoices TableChoice
        {
            get { return m_TableChoice; }
            set
            {
            }
        }

        public EDBTable(Resource parent, string sName) :
            base(parent, sName)
        {
            // Places this database under its parent in both the slash-style browse path and the
            // typed directory path.
            BrowsePath = parent.BrowsePath + DirectoryPathSeparator + sName;

            DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(this.GetType(), sName));
            // Uses integrated Windows security over the DBMSSOCN network library, with the
            // database name as the catalog. MultipleActiveResultSets lets later commands run on
            // this connection while Browse's first reader is still open.
            ConnectionString = "Data Source=" + Server.Computer.BrowsePath + "\\" + (Server as ESQLServer).SQLServerName + ";" +
            "Network Library=DBMSSOCN;Trusted_Connection=yes;" +
            "Initial Catalog=" + sName + ";MultipleActiveResultSets=true;";                        
        }

        /// <summary>
        /// Turns null into an empty string so the NOT NULL columns receive "" rather than a null
        /// parameter value; any other value is stored as its ToString text.
        /// </summary>
        private static object DbText(object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Doubles each closing bracket so the name stays inside the [ ] delimiters, e.g. "A]B"
        /// becomes "A]]B".
        /// </summary>
        private static string BracketText(string value)
        {
            return value == null ? "" : value.Replace("]", "]]");
        }

        public void Connect()
        {
            // Closes any earlier connection before replacing it. A failure here is only logged, so
            // reconnecting still goes ahead.
            if (DBConnection != null)
            {
                try
                {
                    DBConnection.Close();
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("2013091001 - Caught an error trying to close to a DB(this should happen, its trying to close just incase its open). Error: " + ex.Message);
                }
            }
            ConnectToServer();
        }        
        private void ConnectToServer()
        {
            // A new connection object is always assigned, even if Open fails; the failure is only
            // logged and the state stays closed, so the next Browse tries again.
            this.DBConnection = new System.Data.SqlClient.SqlConnection(this.ConnectionString);
            try
            {
                LogTrace.WriteInfo("myConnection.Open()");
                this.DBConnection.Open();
                // Starts the query-notification listener for this connection string once the
                // connection has opened.
                SqlDependency.Start(this.ConnectionString);
            }
            catch (Exception ex)
            {                
                LogTrace.WriteError("2013091002 - Caught an error trying to open a connection to SQL. Error: "+ex.Message);                
            }
        }        
        public override  List<Resource> Browse()
        {
            bool bWasOPCConfigTable = false;
            List<Resource> theList = new List<Resource>();
            if (DBConnection == null || DBConnection.State != ConnectionState.Open)
            {
                Connect();
            }
            try
            {                
                // Reads every non-deleted OPCConfig row. Only the last row's values survive the
                // loop, because each Read overwrites the variables.
                string query =@"
                        SELECT ItemTableName, ItemColumnName, OPCTagPrefix, OPCTagSuffix, OPCTagDelimiter, OPCObjDetails, ExtendedMethod FROM " + UserFriendlyName + ".dbo.OPCConfig WHERE Deleted=0";
                SqlCommand myCommand = new SqlCommand(query, this.DBConnection);
                SqlDataReader myReader;
                myReader = myCommand.ExecuteReader();                
                string ItemColumnName = "";
                string ItemTableName="";
                string OPCTagPrefix = "";
                string OPCTagSuffix = "";
                string OPCTagDelimiter = "";
                bool? ExtendedMethod = false;
                    bool ExtendedMethodBool = true;
                    bool bReadMStatus = true;
                    // If no row is read, the table and column names stay empty, ExtendedMethod
                    // stays false, and the next query is built from empty names.
                    while (bReadMStatus)
                    {
                        if (myReader.Read())
                        {                            
                            ItemColumnName = myReader.GetString(1).Trim();
                            ItemTableName = myReader.GetString(0).Trim();

                            OPCTagPrefix = myReader.IsDBNull(2) ? "" : myReader.GetString(2).Trim();
                            OPCTagSuffix = myReader.IsDBNull(3) ? "" : myReader.GetString(3).Trim();
                            OPCTagDelimiter = myReader.IsDBNull(4) ? "" : myReader.GetString(4).Trim();
                            // Column 5 (OPCObjDetails) is selected but not read. GetBoolean on a
                            // NULL ExtendedMethod throws, which sends control to the fallback
                            // below.
                            ExtendedMethod = myReader.GetBoolean(6);
                        }
                        else
                            bReadMStatus = false;
                    }
                    ExtendedMethodBool = ExtendedMethod.Value;                    
                // Selects every non-deleted, non-empty value of the configured column in the
                // configured table, as the point names.
                query = @"
                          SELECT " + ItemColumnName + " OPCPoint FROM " + UserFriendlyName + ".dbo." + ItemTableName + " WHERE Deleted=0 AND NOT "+ItemColumnName+" Is Null and LEN("+ItemColumnName+")>0";
                List<string> ListofISISItems = (Server as ESQLServer).WriteQuery(query, this.DBConnection);
                if (ListofISISItems.Count() > 0)
                {
                    SqlDependency.Start(this.ConnectionString);
                    this.HasItems = true;
                    Server.HasItems = true;
                }

                // Example: prefix "Plant", delimiter ".", suffix "PV" and point "Tank1" give
                // "Plant.Tank1.PV". The delimiter is added only next to a non-empty prefix or
                // suffix.
                foreach (string sISISItem in ListofISISItems)
                {
                    string isisItemTemp = sISISItem;
                    string isisItem = isisItemTemp.Trim();     
                    
                    
                    if (OPCTagPrefix != null && OPCTagPrefix != "")
                    {
                        isisItem=OPCTagPrefix+OPCTagDelimiter+isisItem;
                    }
                    if (OPCTagSuffix != null && OPCTagSuffix != "")
                    {
                        isisItem = isisItem + OPCTagDelimiter + OPCTagSuffix;
                    }                    
                    ISISItem newISISItem = new ISISItem(this, isisItem, this.DBConnection,ExtendedMethodBool);
                    // Items already present are skipped. If every point already exists, as on a
                    // repeated Browse, the flag stays false and the table-list fallback below also
                    // runs.
                    if (!Items.Contains(newISISItem))
                    {
                        Items.Add(newISISItem);
                        theList.Add(newISISItem);
                        bWasOPCConfigTable=true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteInfo("This is not a set up for ISIS. Caught an exception checking. Exception :" + ex.Message);
                bWasOPCConfigTable = false;
            }
            // Runs when the OPCConfig path threw or added nothing new. Each base table, in name
            // order, becomes an item with the extended method off.
            if (!bWasOPCConfigTable)
            {
                //Simple Way to get things...If you do not have the OPC Config Table in your database.
                try
                {
                    string query = @"SELECT TABLE_NAME 
                        FROM INFORMATION_SCHEMA.TABLES
                        WHERE TABLE_TYPE = 'BASE TABLE' 
                        ORDER BY TABLE_NAME";
                    List<string> tablenames = (Server as ESQLServer).WriteQuery(query, this.DBConnection);

                    foreach (string tablename in tablenames)
                    {
                        string temptablename = tablename;
                        ISISItem newISISItem = new ISISItem(this, temptablename, this.DBConnection,false);
                        if (!Items.Contains(newISISItem))
                        {
                            Items.Add(newISISItem);
                            theList.Add(newISISItem);
                            HasItems = true;
                            Server.HasItems = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors here are shown in a dialog, and the items gathered so far are still
                    // returned.
                    MessageBox.Show("Could not connect to ISIS database because: " + ex.Message);
                }

            }
            return theList;

        }
        public void SetUpTableOptions(TableChoices Choice)
        {
            m_TableChoice = Choice;
        }
       
        public void AddRowToServersTable(EItem item)
        {         
            // The first call for a server inserts its row. Later calls for the same server do
            // nothing, which keeps its alias fixed.
            if (!ListofServers.Contains(item.Server))
            {
                ListofServers.Add(item.Server);
                bool bSuccess = true;
                int i = 0;
                // Sets the alias on the shared server object, so AddRowToAliasTable later writes
                // the final, possibly numbered, server alias.
                item.Server.Alias = item.Server.UserFriendlyName;
                // The loop repeats until an insert succeeds, which clears the flag. Only SQL
                // errors 2627 and 2601 lead to a retry. Any other exception is logged and ends the
                // method, leaving the server in ListofServers with no row written.
                while (bSuccess)
                {
                    try
                    {
                        string query = "";
                        query = "Insert INTO Servers (Alias, Name, Description, ProgID, GUID, Computer) " +
                            "Values(@Alias, @Name, @Description, @ProgID, @GUID, @Computer) ";
                        SqlCommand myCommand2 = new SqlCommand(query, this.DBConnection);
                        myCommand2.Parameters.AddWithValue("@Alias", DbText(item.Server.Alias));
                        myCommand2.Parameters.AddWithValue("@Name", DbText(item.Server.UserFriendlyName));
                        myCommand2.Parameters.AddWithValue("@Description", DbText(item.Server.UserFriendlyName));
                        myCommand2.Parameters.AddWithValue("@ProgID", DbText(item.Server.ProgID));
                        myCommand2.Parameters.AddWithValue("@GUID", DbText(item.Server.AppID));
                        myCommand2.Parameters.AddWithValue("@Computer", DbText(item.Server.Computer.UserFriendlyName));
                        myCommand2.ExecuteNonQuery();
                        bSuccess = false;
                    }
                    catch (Exception ex)
                    {                        
                        SqlException sqlEx = ex as SqlException;
                        if (sqlEx == null || (sqlEx.Number != 2627 && sqlEx.Number != 2601))
                        {
                            LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + ex.ToString());
                            return;
                        }
                        i++;
                        // Example: if "OPCServer" is rejected, the next tries are "OPCServer 1",
                        // "OPCServer 2", and so on, always counted from the friendly name.
                        item.Server.Alias = item.Server.UserFriendlyName+" "+i;                        
                        LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + ex.ToString());
                    }
                }
            }
        }
        public void AddRowToAliasTable(EItem item)
        {  
            bool bSuccess = true;
            int i=0;
            // Resets the alias on each call, so a repeated call starts again from the plain
            // friendly name and retries with " 1", " 2", and so on, as for servers.
            item.Alias = item.UserFriendlyName;
            while(bSuccess)
            {      
                try
                {                    
                    string query6 = "";
                    query6 = "Insert INTO Alias (Alias, Name, Server) " +
                        "Values(@Alias, @Name, @Server) ";
                    SqlCommand myCommand6 = new SqlCommand(query6, this.DBConnection);
                    myCommand6.Parameters.AddWithValue("@Alias", DbText(item.Alias));
                    myCommand6.Parameters.AddWithValue("@Name", DbText(item.UserFriendlyName));
                    // Uses the server's current alias, so calling AddRowToServersTable first makes
                    // this value match that server's row.
                    myCommand6.Parameters.AddWithValue("@Server", DbText(item.Server.Alias));
                    myCommand6.ExecuteNonQuery();
                    bSuccess = false;
                }
                catch (Exception ex)
                {
                    SqlException sqlEx = ex as SqlException;
                    if (sqlEx == null || (sqlEx.Number != 2627 && sqlEx.Number != 2601))
                    {
                        LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + ex.ToString());
                        return;
                    }
                    i++;
                    item.Alias = item.UserFriendlyName+" "+i;
                    LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + ex.ToString());
                }
            }
        }
        public ArchiveItem CreateTable(EItem item)
        {
            ArchiveItem archiveItem = null;

            // Example: OnePerGroup with an update rate of 1000 gives " [ 1000 ] ". The brackets
            // and surrounding spaces stay part of TableName, and that exact string is also the
            // ArchiveItem's name.
            if (this.TableChoice == TableChoices.OneForEverything)
                this.TableName = " [ " + BracketText(OneMainTable) + " ] ";
            else if (this.TableChoice == TableChoices.OnePerGroup)
                this.TableName = " [ " + item.Properties.UpdateRate.ToString() + " ] ";
            else if (this.TableChoice == TableChoices.OnePerServer)
                this.TableName = " [ " + BracketText(item.Server.Alias) + " ] ";
            else
                this.TableName = " [ " + BracketText(item.Alias) + " ] ";            


            try
            {                
                string query5 = "";
                // Per-item tables have no Name column because each one holds a single item. The
                // shared layouts add Name to tell items apart.
                if (this.TableChoice == TableChoices.OnePerItem)
                {
                    query5 = "use " + UserFriendlyName + @";
                    create table	" + this.TableName + @"
                    (
                        Value  varchar(50) NOT NULL,
                        Quality  varchar(50) NOT NULL,
                        TimeStamp  varchar(50) NOT NULL
                    )";
                }
                else
                {
                    query5 = "use " + UserFriendlyName + @"
                        create table	" + this.TableName + @"
                        (
                            Name varchar(50) NOT NULL,
                            Value  varchar(50) NOT NULL,
                            Quality  varchar(50) NOT NULL,
                            TimeStamp  varchar(50) NOT NULL
                        )";
                }

                SqlCommand myCommand5 = new SqlCommand(query5, this.DBConnection);
                // Creating a table that already exists throws, so the Items lookup is skipped and
                // null is returned. Callers must handle null.
                myCommand5.ExecuteNonQuery();
                // Reuses an archive item with the same name, so Items never gets two entries for
                // one table.
                if (!Items.Exists(t => t.UserFriendlyName == this.TableName))
                {
                    archiveItem = new ArchiveItem(this, this.TableName);
                    Items.Add(archiveItem);
                }
                else
                {
                    archiveItem = (ArchiveItem)Items.Find(t => t.UserFriendlyName == this.TableName);
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + ex.ToString());
            }
            return archiveItem;
        }
        public ArchiveItem CreateSetUpTable(string newTableName)
        {            
            ArchiveItem archiveItem = null;
            try
            {
                string query = "";
                // One batch creates the table and inserts a single row holding this database's
                // name and the TableChoice name. That makes SetUpTableOptions the call to make
                // before this one.
                query = "use " + this.UserFriendlyName + @";
                    create table " + newTableName + @"
                    (
                        Name varchar(50) NOT NULL,
                        TableOption varchar(50) NOT NULL,
                    )

                    Insert INTO " + newTableName + " (Name, TableOption) " +
                        "Values(@Name, @TableOption) ";
                SqlCommand myCommand = new SqlCommand(query, this.DBConnection);
                myCommand.Parameters.AddWithValue("@Name", DbText(this.UserFriendlyName));
                myCommand.Parameters.AddWithValue("@TableOption", this.TableChoice.ToString());
                myCommand.ExecuteNonQuery();                
                if (!Items.Exists(t => t.UserFriendlyName == newTableName))
                {
                    archiveItem = new ArchiveItem(this, newTableName);
                    Items.Add(archiveItem);
                }
                else
                {
                    archiveItem = (ArchiveItem) Items.Find(t => t.UserFriendlyName == newTableName);
                }

            }
            catch (Exception ex)
            {                
                LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + ex.ToString());
                // Unlike CreateTable and CreateAliasTable, failures here are logged and rethrown
                // to the caller.
                throw ex;
            }
            return archiveItem;
        }
        public ArchiveItem CreateServersTable(string newTableName)
        {            
            ArchiveItem archiveItem = null;
            try
            {
                string query = "";
                // Alias is the primary key, which is the constraint AddRowToServersTable's retry
                // loop relies on.
                query = "use " + this.UserFriendlyName + @";
                    create table " + newTableName + @"
                    (
                        Alias varchar(200) NOT NULL primary key,
                        Name varchar(200) NOT NULL,
                        Description varchar(200) NOT NULL,
                        ProgID varchar(200) NOT NULL,
                        GUID varchar(200) NOT NULL,
                        Computer varchar(50) NOT NULL,
                    )";
                SqlCommand myCommand = new SqlCommand(query, this.DBConnection);
                myCommand.ExecuteNonQuery();
                if (!Branches.Exists(t => t.UserFriendlyName == newTableName))
                {
                    archiveItem = new ArchiveItem(this, newTableName);
                    Items.Add(archiveItem);
                }
                else
                {
                    archiveItem = (ArchiveItem)Items.Find(t => t.UserFriendlyName == newTableName);
                }

            }
            catch (Exception ex)
            {

                LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + ex.ToString());
                // Failures are logged and rethrown.
                throw ex;
            }
            return archiveItem;
        }
        public ArchiveItem CreateAliasTable(string newTableName)
        {
            ArchiveItem archiveItem = null;
            try
            {
                string query = "";
                // Alias is the primary key here too, matching AddRowToAliasTable's retry on
                // rejected aliases.
                query = "use " + this.UserFriendlyName + @";
                    create table " + newTableName + @"
                    (
                        Alias varchar(50) NOT NULL primary key,
                        Name varchar(50) NOT NULL,
                        Server  varchar(200) NOT NULL,
                    )";
                SqlCommand myCommand = new SqlCommand(query, this.DBConnection);                
                myCommand.ExecuteNonQuery();
                if (!Branches.Exists(t => t.UserFriendlyName == newTableName))
                {
                    archiveItem = new ArchiveItem(this, newTableName);
                    Items.Add(archiveItem);
                }
                else
                {
                    archiveItem = (ArchiveItem)Items.Find(t => t.UserFriendlyName == newTableName);
                }

            }
            catch (Exception ex)
            {
                // Failures are only logged, and null is returned.
                LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + ex.ToString());
               
            }
            return archiveItem;
        }
        
    }
}
