/*
 * Loads and saves tables in several Access databases through the Jet OLE DB provider, finding each
 * file by joining appBase, Form1.TheConfigData.DatabasePath and a file name. Each read method
 * checks that the file exists, takes a system-wide named mutex, opens a connection, fills a new
 * DataSet with a SELECT and then closes the connection and releases the mutex. Most readers store
 * their data adapter and connection in fields. The matching save or update method then reuses that
 * adapter, with a command builder, to write the edited DataSet back. So a save depends on an
 * earlier load of the same table, and the load also sets the connection the save opens. Exceptions
 * are swallowed, so callers learn of failure only from a null or empty DataSet or a false result.
 */
using System.Data;
using System.Data.OleDb;

using System.IO;
using System.Threading;

namespace CalreLor.BridgeMasterControlPanel
{
    public class DatabaseAccess
    {
        #region Private Fields
        /// <summary>
        /// Each adapter field is replaced on every call of its read method, and the matching save
        /// or update method reuses it. A command builder derives INSERT, UPDATE and DELETE commands
        /// from the adapter's stored SELECT.
        /// </summary>
        private OleDbDataAdapter GeneralSettingsDataAdapter;
        private OleDbDataAdapter AdapterConfigDataAdapter;
        private OleDbDataAdapter ValuesUnitsDataAdapter;
        private OleDbDataAdapter EngUnitsDataAdapter;
        private OleDbDataAdapter MarkerDataAdapter;
        private OleDbDataAdapter PartDataAdapter;
        private OleDbDataAdapter GradeDataAdapter;
        private OleDbDataAdapter CustomerDataAdapter;
        private OleDbDataAdapter DatabaseDataAdapter;
        private OleDbDataAdapter PdUnitsDataAdapter;
        private OleDbDataAdapter MapUnitsDataAdapter;
        /// <summary>
        /// Shared by seven read methods and six save methods. Each of those reads assigns a new
        /// connection object here before checking that the file exists, so the connection a save
        /// opens is the one set by the most recent such read.
        /// </summary>
        private OleDbConnection conn;
        /// <summary>
        /// The unit and production tables each have their own connection, created by their read
        /// method and reopened by their save or update method. Reading one of them does not replace
        /// the connection another one depends on.
        /// </summary>
        private OleDbConnection engUnitsConn;
        private OleDbConnection valUnitConn;
        private OleDbConnection PdUnitConn;
        private OleDbConnection mapUnitsConn;
        /// <summary>
        /// Nothing in this class assigns it, so paths are just DatabasePath plus the file name.
        /// DatabasePath therefore needs a trailing separator: "Data\" gives "Data\Part.mdb", while
        /// "Data" would give "DataPart.mdb".
        /// </summary>
        private string appBase = "";
        /// <summary>
        /// The name makes this a system-wide mutex, so every DatabaseAccess instance, and any
        /// process opening the same name, waits on the same lock; false means it is not owned at
        /// creation. A Mutex is owned by a thread and is re-entrant, which the save methods rely on
        /// when they call a read method while already holding it. Each WaitOne must be matched by a
        /// ReleaseMutex on the same thread.
        /// </summary>
        private Mutex databaseMutex = new Mutex(false, "databaseMutex");
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads the Settings table of BridgeMaster.mdb. Returns null when the file is missing.
        /// Because errors are swallowed, an open failure also returns null, and a failed Fill
        /// returns an empty DataSet.
        /// </summary>
        public DataSet GetGeneralSettingsData()
        {
            conn = new OleDbConnection();
            // The existence check runs before the lock is taken, so it does not wait on other
            // users of the mutex.
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "BridgeMaster.mdb"))
            {
                // Held until the finally block, so no other thread or process using this mutex
                // reads or writes a database in the meantime.
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "BridgeMaster.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM Settings", conn);
                    command.CommandTimeout = 30;

                    // Stored in the field so that SaveGeneralSettingsData can build its write
                    // commands from this SELECT.
                    GeneralSettingsDataAdapter = new OleDbDataAdapter();
                    GeneralSettingsDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    // Fill into a DataSet names the new table "Table", and the save methods'
                    // Update(DataSet) writes back to that same default name. The connection is
                    // already open, so Fill leaves it open for the finally block to close.
                    GeneralSettingsDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    // Runs after success or after a swallowed error, closing the connection before
                    // the lock is released so the next holder finds the file free.
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                // Null if the failure happened before the DataSet was created, for example in
                // Open, and an empty DataSet if Fill itself threw.
                return data;
            }

            return null;
        }

        /// <summary>
        /// Reads EventsTbl from EventProc.mdb using the shared conn. No method in this class writes
        /// back through AdapterConfigDataAdapter.
        /// </summary>
        public DataSet GetEventProcessorConfigData()
        {
            conn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "EventProc.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "EventProc.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM EventsTbl", conn);
                    command.CommandTimeout = 30;

                    AdapterConfigDataAdapter = new OleDbDataAdapter();
                    AdapterConfigDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    AdapterConfigDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Reads the Marker table of Marker.mdb and keeps the adapter for SaveMarkerConfigData.
        /// </summary>
        public DataSet GetMarkerConfigData()
        {
            conn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "Marker.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "Marker.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM Marker", conn);
                    command.CommandTimeout = 30;

                    MarkerDataAdapter = new OleDbDataAdapter();
                    MarkerDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    MarkerDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Reads the AITParts table of Part.mdb and keeps the adapter for SavePartConfigData.
        /// </summary>
        public DataSet GetPartConfigData()
        {
            conn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "Part.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "Part.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM AITParts", conn);
                    command.CommandTimeout = 30;

                    PartDataAdapter = new OleDbDataAdapter();
                    PartDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    PartDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Reads the Grades table, which lives in the same Part.mdb file as the parts. It uses its
        /// own adapter, so saving grades and saving parts write different tables.
        /// </summary>
        public DataSet GetGradeConfigData()
        {
            conn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "Part.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "Part.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM Grades", conn);
                    command.CommandTimeout = 30;

                    GradeDataAdapter = new OleDbDataAdapter();
                    GradeDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    GradeDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Reads a table named Settings, as GetGeneralSettingsData does, but from Customer.mdb, so
        /// the two DataSets come from different files.
        /// </summary>
        public DataSet GetCustomerData()
        {
            conn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "Customer.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "Customer.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM Settings", conn);
                    command.CommandTimeout = 30;

                    CustomerDataAdapter = new OleDbDataAdapter();
                    CustomerDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    CustomerDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Reads the DBCompact table, also stored in Customer.mdb, and keeps the adapter for
        /// SaveDatabaseConfigData.
        /// </summary>
        public DataSet GetDatabaseConfigData()
        {
            conn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "Customer.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "Customer.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM DBCompact", conn);
                    command.CommandTimeout = 30;

                    DatabaseDataAdapter = new OleDbDataAdapter();
                    DatabaseDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    DatabaseDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Uses its own PdUnitConn for the PDUnits table of Production Database.mdb.
        /// SavePdUnitsData reopens that same connection later.
        /// </summary>
        public DataSet GetPdUnitData()
        {
            PdUnitConn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "Production Database.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    PdUnitConn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "Production Database.mdb";

                    PdUnitConn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM PDUnits", PdUnitConn);
                    command.CommandTimeout = 30;

                    PdUnitsDataAdapter = new OleDbDataAdapter();
                    PdUnitsDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    PdUnitsDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    PdUnitConn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;

        }

        /// <summary>
        /// Reads UserUnits from DisplaySettings.mdb. It creates valUnitConn and
        /// ValuesUnitsDataAdapter, which UpdateDisplayedUnits needs because that method does not
        /// load them itself.
        /// </summary>
        public DataSet GetValuesUnitsData()
        {
            valUnitConn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "DisplaySettings.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    valUnitConn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "DisplaySettings.mdb";

                    valUnitConn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * from UserUnits", valUnitConn);
                    command.CommandTimeout = 30;

                    ValuesUnitsDataAdapter = new OleDbDataAdapter();
                    ValuesUnitsDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    ValuesUnitsDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    valUnitConn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Reads EngUnits from DisplaySettings.mdb. It creates engUnitsConn and
        /// EngUnitsDataAdapter, which UpdateUnitFormatting needs beforehand.
        /// </summary>
        public DataSet GetEngUnitsData()
        {
            engUnitsConn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "DisplaySettings.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    engUnitsConn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "DisplaySettings.mdb";

                    engUnitsConn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * from EngUnits", engUnitsConn);
                    command.CommandTimeout = 30;

                    EngUnitsDataAdapter = new OleDbDataAdapter();
                    EngUnitsDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    EngUnitsDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    engUnitsConn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Reads UnitMappings from DisplaySettings.mdb. Nothing in this class writes through
        /// MapUnitsDataAdapter.
        /// </summary>
        public DataSet GetUnitMappingsData()
        {
            mapUnitsConn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "DisplaySettings.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    mapUnitsConn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "DisplaySettings.mdb";

                    mapUnitsConn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM UnitMappings", mapUnitsConn);
                    command.CommandTimeout = 30;

                    MapUnitsDataAdapter = new OleDbDataAdapter();
                    MapUnitsDataAdapter.SelectCommand = command;
                    data = new DataSet();
                    MapUnitsDataAdapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    mapUnitsConn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Finds the language flagged Selected in tblLanguage and returns that language's rows from
        /// tblTranslations. Both queries run on one connection under one hold of the lock.
        /// </summary>
        public DataSet GetLanguageStrings()
        {
            // This local variable hides the conn field, so loading language strings does not
            // replace the connection the save methods open.
            OleDbConnection conn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "Language.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "Language.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * from tblLanguage WHERE Selected = true", conn);
                    command.CommandTimeout = 30;

                    OleDbDataAdapter adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = command;
                    data = new DataSet();
                    adapter.Fill(data);

                    // Only the first selected row is used; if several rows are flagged, the others
                    // are ignored.
                    if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                    {
                        object languageID = data.Tables[0].Rows[0]["LanguageID"];

                        // OLE DB binds parameters by position to each ?, so the "@LanguageID" name
                        // has no effect and only the order in which parameters are added matters.
                        command = new OleDbCommand("SELECT * from tblTranslations WHERE LanguageID = ?", conn);
                        command.Parameters.AddWithValue("@LanguageID", languageID);
                        command.CommandTimeout = 30;

                        OleDbDataAdapter translationAdapter = new OleDbDataAdapter();
                        translationAdapter.SelectCommand = command;
                        data = new DataSet();
                        translationAdapter.Fill(data);

                        // Returning from inside try still runs the finally block, so the
                        // connection is closed and the mutex released before the caller gets the
                        // translations.
                        return data;
                    }
                }
                catch
                {
                    // Unlike most read methods, which can return a half-made DataSet, this one
                    // returns null on any exception.
                    return null;
                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                // Reached when no language is selected: the caller gets the tblLanguage result
                // with zero rows, or with no table at all.
                return data;
            }

            return null;
        }

        /// <summary>
        /// Returns every row of tblLanguage, selected or not. It uses a local connection and
        /// adapter, so nothing is kept for a later save.
        /// </summary>
        public DataSet GetAvailableLanguages()
        {
            OleDbConnection conn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "Language.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "Language.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * from tblLanguage", conn);
                    command.CommandTimeout = 30;

                    OleDbDataAdapter adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = command;
                    data = new DataSet();
                    adapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Runs any query text against any file in the database folder and returns the DataSet.
        /// Nothing is kept in fields, so the result cannot be saved back through this class.
        /// </summary>
        public DataSet RunQuery(string query, string database)
        {
            OleDbConnection conn = new OleDbConnection();
            // database is a file name joined directly to DatabasePath, for example "Part.mdb"; a
            // missing file gives null without taking the lock.
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + database))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + database;

                    conn.Open();
                    // The text is executed exactly as given. Fill adds one table per result set,
                    // named "Table", "Table1" and so on.
                    OleDbCommand command = new OleDbCommand(query, conn);
                    command.CommandTimeout = 30;

                    OleDbDataAdapter adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = command;
                    data = new DataSet();
                    adapter.Fill(data);
                }
                catch
                {

                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// Writes the edited Settings rows back to BridgeMaster.mdb and returns true only if Update
        /// completes.
        /// </summary>
        public bool SaveGeneralSettingsData(DataSet configData)
        {
            bool retVal = false;

            try
            {
                // The lock is taken before the lazy load below. Because the mutex is re-entrant,
                // the nested read's own WaitOne and ReleaseMutex only change the ownership count
                // and do not block.
                databaseMutex.WaitOne();

                // A save with no earlier load triggers the load first. If the file is missing,
                // that read leaves the adapter null and conn without a connection string, so Open
                // throws and the method returns false.
                if (GeneralSettingsDataAdapter == null)
                {
                    GetGeneralSettingsData();
                }

                conn.Open();
                // Never read again, but creating it attaches the builder to the adapter so that
                // Update can generate its INSERT, UPDATE and DELETE commands. Updates and deletes
                // need a primary key in the selected table.
                OleDbCommandBuilder cb = new OleDbCommandBuilder(GeneralSettingsDataAdapter);
                // Writes the DataSet's table named "Table", the name Fill gave it, sending one
                // command per added, modified or deleted row. configData should therefore be the
                // DataSet returned by GetGeneralSettingsData, or one with the same table name and
                // columns.
                GeneralSettingsDataAdapter.Update(configData);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                conn.Close();
                databaseMutex.ReleaseMutex();
            }

            return retVal;
        }

        /// <summary>
        /// Saves Marker rows through MarkerDataAdapter, loading it first if no read has happened
        /// yet. Returns false on any exception.
        /// </summary>
        public bool SaveMarkerConfigData(DataSet configData)
        {
            bool retVal = false;

            try
            {
                databaseMutex.WaitOne();

                if (MarkerDataAdapter == null)
                {
                    GetMarkerConfigData();
                }

                conn.Open();
                OleDbCommandBuilder cb = new OleDbCommandBuilder(MarkerDataAdapter);
                MarkerDataAdapter.Update(configData);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                conn.Close();
                databaseMutex.ReleaseMutex();
            }

            return retVal;
        }

        /// <summary>
        /// Saves AITParts rows through PartDataAdapter, loading it first if needed. partData must
        /// hold its rows in a table named "Table".
        /// </summary>
        public bool SavePartConfigData(DataSet partData)
        {
            bool retVal = false;

            try
            {
                databaseMutex.WaitOne();

                if (PartDataAdapter == null)
                {
                    GetPartConfigData();
                }

                conn.Open();
                OleDbCommandBuilder cb = new OleDbCommandBuilder(PartDataAdapter);
                PartDataAdapter.Update(partData);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                conn.Close();
                databaseMutex.ReleaseMutex();
            }

            return retVal;
        }

        /// <summary>
        /// Saves Grades rows back into Part.mdb through GradeDataAdapter, with the same lazy load
        /// and false-on-error behaviour.
        /// </summary>
        public bool SaveGradeConfigData(DataSet gradeData)
        {
            bool retVal = false;

            try
            {
                databaseMutex.WaitOne();

                if (GradeDataAdapter == null)
                {
                    GetGradeConfigData();
                }

                conn.Open();
                OleDbCommandBuilder cb = new OleDbCommandBuilder(GradeDataAdapter);
                GradeDataAdapter.Update(gradeData);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                conn.Close();
                databaseMutex.ReleaseMutex();
            }

            return retVal;
        }

        /// <summary>
        /// Saves the Customer.mdb Settings rows through CustomerDataAdapter, loading it first if it
        /// is still null.
        /// </summary>
        public bool SaveCustomerData(DataSet customerData)
        {
            bool retVal = false;

            try
            {
                databaseMutex.WaitOne();

                if (CustomerDataAdapter == null)
                {
                    GetCustomerData();
                }

                conn.Open();
                OleDbCommandBuilder cb = new OleDbCommandBuilder(CustomerDataAdapter);
                CustomerDataAdapter.Update(customerData);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                conn.Close();
                databaseMutex.ReleaseMutex();
            }

            return retVal;
        }

        /// <summary>
        /// Saves DBCompact rows through DatabaseDataAdapter. Like the other conn-based saves, it
        /// opens the conn field rather than a connection of its own.
        /// </summary>
        public bool SaveDatabaseConfigData(DataSet databaseConfigData)
        {
            bool retVal = false;

            try
            {
                databaseMutex.WaitOne();

                if (DatabaseDataAdapter == null)
                {
                    GetDatabaseConfigData();
                }

                conn.Open();
                OleDbCommandBuilder cb = new OleDbCommandBuilder(DatabaseDataAdapter);
                DatabaseDataAdapter.Update(databaseConfigData);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                conn.Close();
                databaseMutex.ReleaseMutex();
            }

            return retVal;
        }

        /// <summary>
        /// Saves PDUnits rows through PdUnitsDataAdapter, reopening PdUnitConn, which GetPdUnitData
        /// created.
        /// </summary>
        public bool SavePdUnitsData(DataSet PdUnitsData)
        {
            bool retVal = false;

            try
            {
                databaseMutex.WaitOne();

                if (PdUnitsDataAdapter == null)
                {
                    GetPdUnitData();
                }

                PdUnitConn.Open();
                OleDbCommandBuilder cb = new OleDbCommandBuilder(PdUnitsDataAdapter);
                PdUnitsDataAdapter.Update(PdUnitsData);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                PdUnitConn.Close();
                databaseMutex.ReleaseMutex();
            }

            return retVal;
        }

        /// <summary>
        /// Writes UserUnits rows back without loading anything first. GetValuesUnitsData must have
        /// run beforehand, because both valUnitConn and ValuesUnitsDataAdapter come from it.
        /// </summary>
        public bool UpdateDisplayedUnits(DataSet unitData)
        {
            bool retVal = false;

            try
            {
                databaseMutex.WaitOne();

                valUnitConn.Open();
                // Creating the builder is what gives ValuesUnitsDataAdapter its write commands;
                // the variable itself is not used.
                OleDbCommandBuilder cb = new OleDbCommandBuilder(ValuesUnitsDataAdapter);
                ValuesUnitsDataAdapter.Update(unitData);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                valUnitConn.Close();
                databaseMutex.ReleaseMutex();
            }

            return retVal;
        }

        /// <summary>
        /// Writes EngUnits rows back. It expects GetEngUnitsData to have run first, since that read
        /// creates engUnitsConn and EngUnitsDataAdapter.
        /// </summary>
        public bool UpdateUnitFormatting(DataSet formattingData)
        {
            bool retVal = false;

            try
            {
                databaseMutex.WaitOne();

                engUnitsConn.Open();
                OleDbCommandBuilder cb = new OleDbCommandBuilder(EngUnitsDataAdapter);
                EngUnitsDataAdapter.Update(formattingData);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            finally
            {
                engUnitsConn.Close();
                databaseMutex.ReleaseMutex();
            }

            return retVal;
        }

        /// <summary>
        /// Marks as selected each tblLanguage row whose Descr equals ID, clears the flag on all
        /// other rows and saves the table in one pass under one hold of the lock.
        /// </summary>
        public bool SetCurrentLanguage(string ID)
        {
            bool retVal = false;

            OleDbConnection conn = new OleDbConnection();
            if (System.IO.File.Exists(appBase + Form1.TheConfigData.DatabasePath + "Language.mdb"))
            {
                databaseMutex.WaitOne();
                DataSet data = null;

                try
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data source= " + appBase + Form1.TheConfigData.DatabasePath + "Language.mdb";

                    conn.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * from tblLanguage", conn);
                    command.CommandTimeout = 30;

                    OleDbDataAdapter adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = command;
                    data = new DataSet();
                    adapter.Fill(data);

                    // With an empty table the loop does nothing, Update sends no commands, and the
                    // method still returns true.
                    if (data != null && data.Tables.Count > 0)
                    {
                        for (int i = 0; i < data.Tables[0].Rows.Count; i++)
                        {
                            DataRow row = data.Tables[0].Rows[i];
                            // Cleared first so that a row keeps Selected only if it matches. For
                            // rows with Descr "A" and "B" and ID "B", the flags end up false and
                            // true.
                            row["Selected"] = false;

                            // The match is by the Descr text, not by LanguageID. Several rows with
                            // the same Descr would all be selected, and no match leaves every row
                            // unselected.
                            if (row["Descr"].ToString() == ID)
                            {
                                row["Selected"] = true;
                            }
                        }

                        // The builder makes UPDATE commands from "SELECT * from tblLanguage", so
                        // Update can write the changed Selected values; this needs a primary key
                        // on tblLanguage.
                        OleDbCommandBuilder cb = new OleDbCommandBuilder(adapter);
                        adapter.Update(data);

                        // Set only after Update completes, so any failure leaves the result false.
                        retVal = true;
                    }
                }
                catch
                {

                }
                finally
                {
                    conn.Close();
                    databaseMutex.ReleaseMutex();
                }
            }

            // False when Language.mdb is missing, when the query returns no table or when an
            // exception is swallowed.
            return retVal;
        }
        #endregion
    }
}
