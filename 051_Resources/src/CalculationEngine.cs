/*
 * Evaluates formula calculations defined by CSV calculation records and reports their results on
 * timers. AddRecords indexes each record by its calculation identifier and builds
 * ItemFormulasLookup, which maps each item ID a formula reads, and the record's identifier, to its
 * formulas; FormulaCsvLookUp then ties each formula back to its record for the result data type.
 * StartCalculateLoop groups formulas by interval under one one-shot timer per interval, and
 * Timer_Fired evaluates them through Calculate, raises CalculationUpdate with the batch and
 * re-arms the timer. RemoveRecords undoes the indexing and disposes timers left with no formulas,
 * and locks on TimerFormulaLookup and CalculationTimers guard the state shared with timer
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Debugging;
using Resources.InterProcess;
using RpnParser;
namespace Resources
{
    [Serializable]
    public class CalculationEngine
    {
        /// <summary>
        /// Keys are item IDs read by a formula and calculation identifiers; each value holds the
        /// formulas under that key without duplicates, as produced by GetFormulas.
        /// </summary>
        public Dictionary<string, List<string>> ItemFormulasLookup { get; set; } = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> CalculationIDLookup { get; set; } = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> InputItemLookup { get; set; } = new Dictionary<string, List<string>>();
        /// <summary>
        /// The timers are not serialized. After deserialization this property is set to a new,
        /// empty dictionary.
        /// </summary>
        [field: NonSerialized]
        public Dictionary<int, Timer> CalculationTimers { get; set; } = new Dictionary<int, Timer>();
        /// <summary>
        /// Formatter deserialization runs no constructor or field initializer, so without this
        /// callback CalculationTimers would be null and StartCalculateLoop would throw on its first
        /// ContainsKey.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            CalculationTimers = new Dictionary<int, Timer>();
        }
        /// <summary>
        /// Interval in milliseconds mapped to the formulas evaluated each time that interval's
        /// timer fires.
        /// </summary>
        public Dictionary<int, List<string>> TimerFormulaLookup { get; set; } = new Dictionary<int, List<string>>();
        /// <summary>
        /// Formula mapped to its record, which Timer_Fired uses to pick the result data type.
        /// </summary>
        public Dictionary<string, CsvCalculationFile> FormulaCsvLookUp { get; private set; } = new Dictionary<string, CsvCalculationFile>();
        public Dictionary<string, CsvCalculationFile> IdentifierCsvLookUp { get; private set; } = new Dictionary<string, CsvCalculationFile>();
        public List<CsvCalculationFile> Records { get; private set; } = new List<CsvCalculationFile>();
        public Dictionary<string, List<string>> TimerInputItemLookup { get; set; } = new Dictionary<string, List<string>>();
        /// <summary>
        /// One calculator per distinct formula string, created on first use and shared by every
        /// timer; the dictionary itself is the lock object.
        /// </summary>
        private Dictionary<string, RPNCalculator> m_calculators = new Dictionary<string, RPNCalculator>();
        /// <summary>
        /// Formula mapped to the input values Timer_Fired passes to Calculate for it.
        /// </summary>
        public Dictionary<string, Dictionary<string, ItemVQT>> FormulaItemVQTs { get; set; } = new Dictionary<string, Dictionary<string, ItemVQT>>();

        /// <summary>
        /// Receives one batch per timer firing, keyed by formula, with each value an ItemVQT
        /// result.
        /// </summary>
        public delegate void dCalculationUpdate(Dictionary<string, object> calculations);

        public dCalculationUpdate CalculationUpdate;

        public CalculationEngine()
        {

        }
        public void AddRecords(List<CsvCalculationFile> records)
        {
            foreach (CsvCalculationFile record in records)
            {
                // Filled before the loop further down so FormulaCsvLookUp can resolve records
                // added in this same call.
                IdentifierCsvLookUp[CsvCalculationFile.GetCalculationIdentifier(record)] = record;
            }
            Dictionary<string, List<string>> formulas = GetFormulas(records);
            foreach (var v in formulas)
            {
                //Add to conversion lookup
                if (!ItemFormulasLookup.ContainsKey(v.Key))
                {
                    ItemFormulasLookup[v.Key] = new List<string>();
                }

                foreach (string formula in v.Value)
                {
                    if (!ItemFormulasLookup[v.Key].Contains(formula))
                    {
                        ItemFormulasLookup[v.Key].Add(formula);
                    }
                }
            }

            // Walks the whole lookup, not just new formulas. Example: a record with identifier C1
            // and formula A+B gives keys A, B and C1; only C1 matches an identifier, so
            // FormulaCsvLookUp[A+B] becomes that record.
            foreach (KeyValuePair<string, List<string>> kvp in ItemFormulasLookup)
            {
                if (IdentifierCsvLookUp.TryGetValue(kvp.Key, out CsvCalculationFile value))
                {
                    foreach (string formula in kvp.Value)
                    {
                        FormulaCsvLookUp[formula] = value;
                    }
                }
            }
            Records.AddRange(records);
        }
        public void RemoveRecords(List<CsvCalculationFile> records)
        {
            foreach (CsvCalculationFile record in records)
            {
                // Locks are taken TimerFormulaLookup first, then CalculationTimers; Timer_Fired
                // takes them one at a time, so no reverse nesting exists.
                lock (TimerFormulaLookup)
                {
                    string calculation = CsvCalculationFile.GetCalculationIdentifier(record);

                    IdentifierCsvLookUp.Remove(calculation);

                    List<int> deadtimers = new List<int>();

                    foreach (KeyValuePair<int, List<string>> timerloop in TimerFormulaLookup)
                    {
                        List<string> timerremove = new List<string>();
                        foreach (string currentcalc in timerloop.Value)
                        {
                            if (currentcalc == record.Formula) timerremove.Add(currentcalc);
                        }

                        timerremove.ForEach(calc => timerloop.Value.Remove(calc));

                        // Any interval whose list is now empty, including one emptied earlier by
                        // RemoveFromLoop, has its timer disposed and its entry dropped.
                        if (timerloop.Value.Count == 0) deadtimers.Add(timerloop.Key);
                    }

                    foreach (int timer in deadtimers)
                    {
                        lock (CalculationTimers)
                        {
                            if (CalculationTimers.TryGetValue(timer, out Timer deadtimer)) deadtimer.Dispose();
                            CalculationTimers.Remove(timer);
                        }

                        TimerFormulaLookup.Remove(timer);
                    }

                    FormulaCsvLookUp.Remove(record.Formula);
                    InputItemLookup.Remove(calculation);
                    EVirtualItem.ReturnItemIDsFromExpression(record.Formula);
                    Records.Remove(record);
                }
            }
            // The removed formulas are taken out of every key they map to, including input item
            // IDs. A key is dropped only once no formula remains under it.
            Dictionary<string, List<string>> formulas = GetFormulas(records);
            foreach (var kvp in formulas)
            {
                if (ItemFormulasLookup.TryGetValue(kvp.Key, out List<string> remaining))
                {
                    kvp.Value.ForEach(f => remaining.Remove(f));
                    if (remaining.Count == 0) ItemFormulasLookup.Remove(kvp.Key);
                }
            }
        }
        /// <summary>
        /// The given dictionary is assigned, not copied, so later AddRecords and RemoveRecords
        /// calls change the caller's instance.
        /// </summary>
        public CalculationEngine(Dictionary<string, List<string>> formulas)
        {
            ItemFormulasLookup = formulas;
        }
        public void StartCalculateLoop(int interval, List<string> formulas)
        {
            lock (TimerFormulaLookup)
            {
                if (!CalculationTimers.ContainsKey(interval))
                {
                    // The interval is passed as timer state so Timer_Fired knows which list to
                    // run. With period Infinite the timer fires once; Timer_Fired re-arms it after
                    // its work, so runs for one interval never overlap and the gap between runs is
                    // the interval plus calculation time.
                    CalculationTimers[interval] = new Timer(Timer_Fired, interval, interval, Timeout.Infinite);
                }

                if (!TimerFormulaLookup.ContainsKey(interval))
                {
                    TimerFormulaLookup[interval] = new List<string>();
                }

                foreach (string formula in formulas)
                {
                    if (!TimerFormulaLookup[interval].Contains(formula))
                    {
                        TimerFormulaLookup[interval].Add(formula);
                    }
                }
            }
        }
        /// <summary>
        /// TimerFormulaLookup is kept, so a later StartCalculateLoop for the same interval creates
        /// a fresh timer that also runs the formulas registered before the stop.
        /// </summary>
        public void StopCalculateLoops()
        {
            lock (CalculationTimers)
            {
                foreach (KeyValuePair<int, Timer> kvp in CalculationTimers)
                {
                    kvp.Value?.Dispose();
                }

                CalculationTimers.Clear();

            }
        }
        /// <summary>
        /// The timer stays even if the list becomes empty; it keeps firing and raising
        /// CalculationUpdate with an empty batch until RemoveRecords or StopCalculateLoops disposes
        /// it.
        /// </summary>
        public void RemoveFromLoop(int interval, string formula)
        {
            lock (TimerFormulaLookup)
            {
                if (TimerFormulaLookup.ContainsKey(interval) && TimerFormulaLookup[interval].Contains(formula))
                {
                    TimerFormulaLookup[interval].Remove(formula);
                }
            }
        }
        private void Timer_Fired(object state)
        {
            int interval = (int)state;

            List<string> calculations;

            lock (TimerFormulaLookup)
            {
                // An interval dropped by RemoveRecords returns here without re-arming, which ends
                // that loop.
                if (!TimerFormulaLookup.TryGetValue(interval, out calculations))
                {
                    return;
                }
            }

            Dictionary<string, object> values = new Dictionary<string, object>();
            Dictionary<string, ItemVQT> inputQTs = new Dictionary<string, ItemVQT>();

            // A copy is iterated because the list is read outside the lock while
            // StartCalculateLoop or RemoveFromLoop may change it.
            foreach (string calculation in calculations.ToList())
            {
                // Formulas with no matching record are calculated as string.
                Type type = typeof(string);
                if (FormulaCsvLookUp.TryGetValue(calculation, out CsvCalculationFile record))
                {
                    type = record.GetDatatype();
                }

                if (FormulaItemVQTs.TryGetValue(calculation, out Dictionary<string, ItemVQT> vqts))
                {
                    inputQTs = vqts;
                }

                ItemVQT value = Calculate(inputQTs, calculation, type, true);
                values.Add(calculation, value);

            }
            // Raised on the timer's thread pool thread, after every formula in the batch has been
            // calculated.
            CalculationUpdate?.Invoke(values);

            lock (CalculationTimers)
            {
                // Re-arming is skipped when StopCalculateLoops or RemoveRecords removed the timer
                // while this run was calculating.
                if (CalculationTimers.ContainsKey(interval)) CalculationTimers[interval].Change(interval, Timeout.Infinite);
            }
        }
        /// <summary>
        /// Only the first formula under the identifier is parsed; the result is true when it calls
        /// ping or pingport in any letter case, and false for an unknown identifier.
        /// </summary>
        public bool IsSlowCalculate(string calculationid)
        {
            if (!ItemFormulasLookup.TryGetValue(calculationid, out List<string> formulas))
            {
                return false;
            }
            else
            {

                //get formula from id
                List<RpnElement> elements = Parser.ParseExpression(new MathParser(), formulas.FirstOrDefault(), new List<string>());

                //check for ping items
                foreach (var element in elements)
                {
                    if (element.ElementType != ElementType.Function)
                    {
                        continue;
                    }


                    switch ((element as RpnFunction).Name.ToLower())
                    {
                        case "ping":
                        case "pingport":
                            {
                                return true;
                            }
                        default: break;
                    }
                }
            }
            return false;
        }
        public ItemVQT Calculate(Dictionary<string, ItemVQT> inputs, string formula, Type datatype, bool bFromTimer)
        {
            RPNCalculator calculator;
            lock (m_calculators)
            {
                // The inputs of the first call seed the constructor; later calls hand their own
                // inputs to TryCalculate.
                if (!m_calculators.ContainsKey(formula))
                {
                    m_calculators[formula] = new RPNCalculator(formula, inputs);
                }

                calculator = m_calculators[formula];
            }

            // A nullable result gives three outcomes: true, false (which is logged) and null, each
            // mapped to its own status code below with both timestamps set to local time now.
            bool? calculated = calculator.TryCalculate(inputs, datatype, out object result, out Exception calculationError, bFromTimer);

            if (calculated == true)
            {
                return new ItemVQT() { StatusCode = 0, SourceTimeStamp = DateTime.Now, ServerTimeStamp = DateTime.Now, Value = result };
            }

            else if(calculated == false)
            {

                LogTrace.WriteError(string.Format("An error occurred when calculating the expression \"{0}\". Error: {1}", formula, calculationError));

                return new ItemVQT() { StatusCode = 0x80000000, SourceTimeStamp = DateTime.Now, ServerTimeStamp = DateTime.Now, Value = result };
            }
            else
            {
                return new ItemVQT() { StatusCode = 0x00A20000, SourceTimeStamp = DateTime.Now, ServerTimeStamp = DateTime.Now, Value = result };
            }
        }
        /// <summary>
        /// Example: record with identifier C1 and formula A+B yields A -&gt; [A+B], B -&gt; [A+B],
        /// C1 -&gt; [A+B]; a second record reading A adds its formula to A's list.
        /// </summary>
        public static Dictionary<string, List<string>> GetFormulas(List<CsvCalculationFile> records)
        {
            Dictionary<string, List<string>> ItemFormulas = new Dictionary<string, List<string>>();
            foreach (CsvCalculationFile record in records)
            {
                try
                {
                    List<string> itemids = EVirtualItem.ReturnItemIDsFromExpression(record.Formula);
                    foreach (var itemid in itemids)
                    {

                        if (!ItemFormulas.ContainsKey(itemid))
                        {
                            ItemFormulas[itemid] = new List<string>();
                        }
                        if (!ItemFormulas[itemid].Contains(record.Formula))
                        {
                            ItemFormulas[itemid].Add(record.Formula);
                        }
                    }

                    string id = CsvCalculationFile.GetCalculationIdentifier(record);
                    // The identifier is added only when absent, so if it already appears as an
                    // item ID or an earlier record's identifier, this formula is not appended
                    // under it.
                    if (!ItemFormulas.ContainsKey(id))
                    {
                        ItemFormulas[id] = new List<string> { record.Formula };
                    }
                }
                catch (Exception)
                {
                    // A record whose processing throws is skipped, but entries added for it before
                    // the exception stay in the result.
                    continue;
                }
            }

            return ItemFormulas;
        }

    }
}
