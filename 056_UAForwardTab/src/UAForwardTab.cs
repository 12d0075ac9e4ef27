/*
 * Counts how many forwarding items have bad or doubtful sources and destinations, shows those
 * counts in a summary list view, and sets up the columns and managers of the tab's main item list.
 * Summary rows are built once, and the value cell of each row is stored in m_SummaryRefernce under
 * a SummaryListViewItems key. The update methods then walk m_virtualItemList, tally the counts and
 * write text only into keys that were registered. EVirtualItem entries are judged from the live
 * state of their first input item and their destination item. Other entries are judged from the
 * text fields returned by GetItemInformation. InitializeManagers links ServerCreator and
 * ServerManager, then loads, applies and saves the column setup.
 */
using Expert_Server_Configuration;
using Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace UAForwardTab

{
    public partial class UAForwardTab : UserControl, ServerTab
    {
        /// <summary>
        /// Fills lv_SummaryList with one label row per figure and records each row's second
        /// sub-item in m_SummaryRefernce, so later updates can set the text directly without
        /// searching the list. When ArchiveSetup() returns true, only the item count and three
        /// source rows are created (4 rows in all); otherwise 11 rows are created. Keys that are
        /// not registered here are skipped by the update methods' ContainsKey checks. Calling this
        /// twice without clearing m_SummaryRefernce makes Dictionary.Add throw on the repeated key.
        /// </summary>
        private void InitializeSummaryItemsOld()
        {
            // The counter assumes lv_SummaryList starts empty: each Items.Add appends, so
            // Items[i++] is the row just added, and the value cell is SubItems[1], the one added
            // after the label.
            int i = 0;
            ListViewItem summary = new ListViewItem("# of Items");
            // The item count here is read from lv_VirtualBridge at this moment; the update methods
            // later overwrite it with itemCount.
            summary.SubItems.Add(lv_VirtualBridge.Items.Count.ToString());
            lv_SummaryList.Items.Add(summary);
            m_SummaryRefernce.Add(SummaryListViewItems.TotalNumOfItems, lv_SummaryList.Items[i++].SubItems[1]);
            if (!ArchiveSetup())
            {
                summary = new ListViewItem("# of bad source items");
                // Every count row starts as "0" until the first update writes a computed value.
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.SourceBadItemCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("# of bad destination items");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.DestinationBadItemCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("# of source items with good quality");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.SourceGoodQualityCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("# of destination items with good quality");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.DestinationGoodQualityCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("# of source items with bad quality");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.SourceBadQualityCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("# of destination items with bad quality");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.DestinationBadQualityCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("# of source items with uncertain quality");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.SourceUncertainItemCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("# of destination items with uncertain quality");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.DestinationUncertainItemCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("Source good quality %");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.SourceGoodQualityPercentage, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("Destination good quality %");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.DestinationGoodQualityPercentage, lv_SummaryList.Items[i++].SubItems[1]);
            }
            else
            {
                // Archive setups get only source-side rows, so no destination or percentage keys
                // are registered and those computed values are never displayed.
                summary = new ListViewItem("# of bad source items");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.SourceBadItemCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("# of source items with bad quality");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.SourceBadQualityCount, lv_SummaryList.Items[i++].SubItems[1]);
                summary = new ListViewItem("# of source items with uncertain quality");
                summary.SubItems.Add("0");
                lv_SummaryList.Items.Add(summary);
                m_SummaryRefernce.Add(SummaryListViewItems.SourceUncertainItemCount, lv_SummaryList.Items[i++].SubItems[1]);
            }

        }

        /// <summary>
        /// Recomputes every summary figure from m_virtualItemList and writes it into the cells
        /// registered in m_SummaryRefernce. Each item adds at most one to each per-side bad count
        /// and at most one to aggregateBadItems. The bool flags declared per item guard those
        /// increments, so the order of the checks below decides which counters a later check can
        /// still raise. Good counts are what remains of itemCount after the bad and uncertain items
        /// are taken out.
        /// </summary>
        private void UpdateSummaryItems()
        {
            // When called from another thread, CheckServerConnectionStatus and the recount are
            // marshalled to the UI thread.
            if (lv_SummaryList.InvokeRequired)
            {
                // Invoke runs the delegate on the thread that owns the list view and blocks the
                // caller until it finishes. The nested call then finds InvokeRequired false and
                // takes the else branch, so the recursion is one level deep.
                lv_SummaryList.Invoke((MethodInvoker)(delegate ()
                {
                    CheckServerConnectionStatus();
                    UpdateSummaryItems();
                }));
            }
            else
            {
                // Which of the three total keys exist depends on the rows that were created. Each
                // one is written with itemCount, not with the row count of lv_VirtualBridge.
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceTotalNumOfItems))
                    m_SummaryRefernce[SummaryListViewItems.SourceTotalNumOfItems].Text = this.itemCount.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationTotalNumOfItems))
                    m_SummaryRefernce[SummaryListViewItems.DestinationTotalNumOfItems].Text = this.itemCount.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.TotalNumOfItems))
                    m_SummaryRefernce[SummaryListViewItems.TotalNumOfItems].Text = this.itemCount.ToString();

                // Per-side counters count items, while aggregateBadItems and aggregateBadQuality
                // count an item once even when both of its sides are bad.
                int badSources = 0;
                int badDestinations = 0;
                int aggregateBadItems = 0;
                int sourcesWithBadQuality = 0;
                int destinationsWithBadQuality = 0;
                int aggregateBadQuality = 0;
                int sourcesWithUncertainQuality = 0;
                int destinationsWithUncertaintyQuality = 0;
                int totalUnceratinQuality = 0;
                ulong virtualItemsUpdateCount = 0;

                // Each entry is either an EVirtualItem, judged from the state of its linked items,
                // or something else, which is passed to GetItemInformation as a UAItem and judged
                // from the returned strings.
                foreach (EItem currentItem in m_virtualItemList)
                {
                    virtualItemsUpdateCount += currentItem.Properties.UpdateCount;

                    // These flags are reset for every item, which limits each item to one
                    // increment of aggregateBadItems and, through aggregateUncertainItemAdded, one
                    // increment of aggregateBadQuality.
                    bool aggregateBadItemAdded = false;
                    bool aggregateUncertainItemAdded = false;
                    if (currentItem is EVirtualItem)
                    {
                        // Only the first input item is treated as the source. With no inputs,
                        // FirstOrDefault yields null and the source check below is skipped; a null
                        // destination is skipped the same way.
                        EItem sourceItem = ((EVirtualItem)currentItem).InputItems.FirstOrDefault() as EItem;
                        EItem destinationItem = ((EVirtualItem)currentItem).DestinationItem;
                        // A side is bad when its item is not in the Asynchronous state, or when
                        // the item or its server has a BState other than None. Example: if both
                        // sides are bad, badSources and badDestinations each rise by 1, but
                        // aggregateBadItems rises by 1 only.
                        if ((sourceItem != null) && (sourceItem.State != EItem.ItemState.Asynchronous ||
                            sourceItem.BState != Resource.BaseState.None || sourceItem.Server.BState != Resource.BaseState.None))
                        {
                            badSources++;
                            if (!aggregateBadItemAdded) aggregateBadItems++;
                            aggregateBadItemAdded = true;
                        }
                        if ((destinationItem != null) && (destinationItem.State != EItem.ItemState.Asynchronous ||
                            destinationItem.BState != Resource.BaseState.None || destinationItem.Server.BState != Resource.BaseState.None))
                        {
                            badDestinations++;
                            if (!aggregateBadItemAdded) aggregateBadItems++;
                            aggregateBadItemAdded = true;
                        }
                    }
                    else
                    {
                        // The bridge state, the bridge status and both qualities arrive as
                        // strings. Enum.Parse matches names case-insensitively because of the true
                        // argument, and it throws ArgumentException for text it cannot match as a
                        // name or a number of the enum.
                        ItemInformation iInfo = GetItemInformation(currentItem as UAItem);
                        // These flags keep this item's contribution to badSources and
                        // badDestinations at one each, however many of the following checks fail.
                        bool sourceBadItemAdded = false;
                        bool destinationBadItemAdded = false;
                        string bridgeStateText = iInfo.BridgeState;
                        EVirtualItem.eBridgeState parsedBridgeState;
                        // A missing bridge state is treated as BothDisconnected, which reaches the
                        // default case and marks both sides bad.
                        if (string.IsNullOrEmpty(bridgeStateText))
                        {
                            parsedBridgeState = EVirtualItem.eBridgeState.BothDisconnected;
                        }
                        else
                            parsedBridgeState = (EVirtualItem.eBridgeState)Enum.Parse(typeof(EVirtualItem.eBridgeState), bridgeStateText, true);
                        // BothConnected adds nothing, and each single disconnected side adds to
                        // its own bad count. Any other state, including BothDisconnected, marks
                        // both sides bad and still adds only 1 to aggregateBadItems.
                        switch (parsedBridgeState)// Process Bridge State
                        {
                            case EVirtualItem.eBridgeState.BothConnected:
                                break;

                            case EVirtualItem.eBridgeState.SourceDisconnected:
                                if (!sourceBadItemAdded) badSources++;
                                if (!aggregateBadItemAdded) aggregateBadItems++;
                                aggregateBadItemAdded = true;
                                sourceBadItemAdded = true;
                                break;

                            case EVirtualItem.eBridgeState.DestinationDisconnected:
                                if (!destinationBadItemAdded) badDestinations++;
                                if (!aggregateBadItemAdded) aggregateBadItems++;
                                aggregateBadItemAdded = true;
                                destinationBadItemAdded = true;
                                break;

                            default:
                                if (!sourceBadItemAdded) badSources++;
                                if (!destinationBadItemAdded) badDestinations++;
                                if (!aggregateBadItemAdded) aggregateBadItems++;
                                aggregateBadItemAdded = true;
                                sourceBadItemAdded = true;
                                destinationBadItemAdded = true;
                                break;
                        }

                        string currentBridgeStatusState = iInfo.BridgeStatus;
                        EVirtualItem.eBridgeStatus parsedBridgeStatus;
                        // A missing status is treated as BadBad. That only matters when the state
                        // is BothConnected, where BadBad reaches the default case.
                        if (string.IsNullOrEmpty(currentBridgeStatusState))
                        {
                            parsedBridgeStatus = EVirtualItem.eBridgeStatus.BadBad;
                        }
                        else
                            parsedBridgeStatus = (EVirtualItem.eBridgeStatus)Enum.Parse(typeof(EVirtualItem.eBridgeStatus), currentBridgeStatusState, true);

                        // For any other state the status is ignored, so a disconnected item's
                        // quality counters come only from the numeric or text quality checks
                        // further down.
                        if (parsedBridgeState == EVirtualItem.eBridgeState.BothConnected) //The item is not paused so we could process a bridge status
                        {
                            // BadGood raises the source bad and bad-quality counts, and GoodBad
                            // raises the destination ones. Any other status, including BadBad,
                            // raises both sides' counts but adds only 1 to aggregateBadQuality.
                            switch (parsedBridgeStatus) //Process bridge Statuses
                            {
                                case EVirtualItem.eBridgeStatus.GoodGood:
                                    break;

                                // With the state BothConnected, no earlier check has set
                                // sourceBadItemAdded, so this branch always adds the item to
                                // badSources.
                                case EVirtualItem.eBridgeStatus.BadGood:
                                    if (!sourceBadItemAdded) badSources++;
                                    if (!aggregateBadItemAdded) aggregateBadItems++;
                                    aggregateBadItemAdded = true;

                                    sourcesWithBadQuality++;
                                    if (!aggregateUncertainItemAdded) aggregateBadQuality++;
                                    aggregateUncertainItemAdded = true;
                                    sourceBadItemAdded = true;
                                    break;

                                case EVirtualItem.eBridgeStatus.GoodBad:
                                    if (!destinationBadItemAdded) badDestinations++;
                                    if (!aggregateBadItemAdded) aggregateBadItems++;
                                    destinationsWithBadQuality++;
                                    if (!aggregateUncertainItemAdded) aggregateBadQuality++;
                                    aggregateBadItemAdded = true;
                                    aggregateUncertainItemAdded = true;
                                    destinationBadItemAdded = true;
                                    break;

                                default:
                                    if (!sourceBadItemAdded) badSources++;
                                    if (!destinationBadItemAdded) badDestinations++;
                                    if (!aggregateBadItemAdded) aggregateBadItems++;
                                    aggregateBadItemAdded = true;
                                    sourceBadItemAdded = true;
                                    destinationBadItemAdded = true;
                                    sourcesWithBadQuality++;
                                    if (!aggregateUncertainItemAdded) aggregateBadQuality++;
                                    aggregateUncertainItemAdded = true;
                                    destinationsWithBadQuality++;
                                    break;
                            }
                        }

                        // Numeric source qualities are compared with 0xC0 (192): a lower value
                        // counts as bad, a higher value counts as uncertain, and exactly 192 adds
                        // nothing. Example: "150" raises badSources and sourcesWithBadQuality by
                        // 1, unless the source was already counted as bad; "216" raises
                        // sourcesWithUncertainQuality by 1.
                        int sourceQualityValue;
                        if (int.TryParse(iInfo.SourceQuality, out sourceQualityValue))//Check for bad generic status
                        {
                            if (sourceQualityValue < 0xC0)//If the source is bad add bad returns
                            {
                                if (!sourceBadItemAdded) badSources++;
                                if (!aggregateBadItemAdded) aggregateBadItems++;
                                aggregateBadItemAdded = true;

                                sourcesWithBadQuality++;
                                if (!aggregateUncertainItemAdded) aggregateBadQuality++;
                                aggregateUncertainItemAdded = true;
                                sourceBadItemAdded = true;
                                // Setting destinationBadItemAdded here means a bad destination
                                // quality later on the same item still raises
                                // destinationsWithBadQuality but no longer raises badDestinations.
                                destinationBadItemAdded = true;
                            }
                            else if (sourceQualityValue > 0xC0)
                            {
                                // An uncertain source is not added to badSources, so it lowers the
                                // good count only through sourcesWithUncertainQuality.
                                sourcesWithUncertainQuality++;
                            }
                        }
                        else if(!iInfo.SourceQuality.ToLower().Contains("good"))//if the source cannot be read treat it as bad
                        {
                            if (!sourceBadItemAdded) badSources++;
                            if (!aggregateBadItemAdded) aggregateBadItems++;
                            aggregateBadItemAdded = true;

                            sourcesWithBadQuality++;
                            if (!aggregateUncertainItemAdded) aggregateBadQuality++;
                            aggregateUncertainItemAdded = true;
                            sourceBadItemAdded = true;
                            destinationBadItemAdded = true;
                        }

                        // Numeric destination qualities below 0xBF (191) count as bad and values
                        // above 0xC0 (192) count as uncertain, so 191 and 192 add nothing.
                        // Example: "100" raises destinationsWithBadQuality, and it raises
                        // badDestinations only if no earlier check on this item set
                        // destinationBadItemAdded.
                        int destinationQualityValue;
                        if (int.TryParse(iInfo.DestinationQuality, out destinationQualityValue))//Check for bad returns
                        {
                            if (destinationQualityValue < 0xBF)
                            {
                                if (!destinationBadItemAdded) badDestinations++;
                                if (!aggregateBadItemAdded) aggregateBadItems++;
                                aggregateBadItemAdded = true;

                                destinationsWithBadQuality++;
                                if (!aggregateUncertainItemAdded) aggregateBadQuality++;
                                aggregateUncertainItemAdded = true;
                                sourceBadItemAdded = true;
                                destinationBadItemAdded = true;
                            }
                            else if (destinationQualityValue > 0xC0)
                            {
                                destinationsWithUncertaintyQuality++;
                            }
                        }
                        else if(!iInfo.DestinationQuality.ToLower().Contains("good"))
                        {
                            if (!destinationBadItemAdded) badDestinations++;
                            if (!aggregateBadItemAdded) aggregateBadItems++;
                            aggregateBadItemAdded = true;
                            
                            destinationsWithBadQuality++;
                            if (!aggregateUncertainItemAdded) aggregateBadQuality++;
                            aggregateUncertainItemAdded = true;
                            sourceBadItemAdded = true;
                            destinationBadItemAdded = true;
                        }
                    }
                }

                // Good counts subtract both uncertain and bad items from itemCount. Example:
                // itemCount 10, badSources 2 and sourcesWithUncertainQuality 1 give a
                // sourceGoodQualityCount of 7.
                int sourceGoodQualityCount = itemCount - sourcesWithUncertainQuality - badSources;
                int destinationGoodQualityCount = itemCount - destinationsWithUncertaintyQuality - badDestinations;
                int totalGoodQuality = itemCount - totalUnceratinQuality - aggregateBadItems;

                // An itemCount of 0 yields 0 instead of dividing by zero. Otherwise 7 of 10 gives
                // 70, and 2 of 3 gives 66.666…, which the "0.##" format shows as "66.67%". The
                // format drops trailing zeros, so 70 prints as "70%", and the decimal separator
                // follows the current culture.
                double sourceGoodQualityPercentage = itemCount == 0 ? 0 : (double)sourceGoodQualityCount / itemCount * 100;
                double destinationGoodQualityPercentage = itemCount == 0 ? 0 : (double)destinationGoodQualityCount / itemCount * 100;
                double totalGoodQualityPercentage = itemCount == 0 ? 0 : (double)totalGoodQuality / itemCount * 100;

                // Each write is guarded by ContainsKey because the registered rows differ between
                // setups. Keys with no row are skipped; for example, InitializeSummaryItemsOld
                // never adds the Total… keys.
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceGoodQualityCount))
                    m_SummaryRefernce[SummaryListViewItems.SourceGoodQualityCount].Text = sourceGoodQualityCount.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationGoodQualityCount))
                    m_SummaryRefernce[SummaryListViewItems.DestinationGoodQualityCount].Text = destinationGoodQualityCount.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.TotalGoodQualityCount))
                    m_SummaryRefernce[SummaryListViewItems.TotalGoodQualityCount].Text = totalGoodQuality.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceBadItemCount))
                    m_SummaryRefernce[SummaryListViewItems.SourceBadItemCount].Text = badSources.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationBadItemCount))
                    m_SummaryRefernce[SummaryListViewItems.DestinationBadItemCount].Text = badDestinations.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.TotalBadItemCount))
                    m_SummaryRefernce[SummaryListViewItems.TotalBadItemCount].Text = aggregateBadItems.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceBadQualityCount))
                    m_SummaryRefernce[SummaryListViewItems.SourceBadQualityCount].Text = sourcesWithBadQuality.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationBadQualityCount))
                    m_SummaryRefernce[SummaryListViewItems.DestinationBadQualityCount].Text = destinationsWithBadQuality.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.TotalBadQualityCount))
                    m_SummaryRefernce[SummaryListViewItems.TotalBadQualityCount].Text = aggregateBadQuality.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceUncertainItemCount))
                    m_SummaryRefernce[SummaryListViewItems.SourceUncertainItemCount].Text = sourcesWithUncertainQuality.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationUncertainItemCount))
                    m_SummaryRefernce[SummaryListViewItems.DestinationUncertainItemCount].Text = destinationsWithUncertaintyQuality.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.TotalUncertainItemCount))
                    m_SummaryRefernce[SummaryListViewItems.TotalUncertainItemCount].Text = totalUnceratinQuality.ToString();
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceGoodQualityPercentage))
                    m_SummaryRefernce[SummaryListViewItems.SourceGoodQualityPercentage].Text = sourceGoodQualityPercentage.ToString("0.##") + "%";
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationGoodQualityPercentage))
                    m_SummaryRefernce[SummaryListViewItems.DestinationGoodQualityPercentage].Text = destinationGoodQualityPercentage.ToString("0.##") + "%";
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.TotalGoodQualityPercentage))
                    m_SummaryRefernce[SummaryListViewItems.TotalGoodQualityPercentage].Text = totalGoodQualityPercentage.ToString("0.##") + "%";
            }
        }

        /// <summary>
        /// Recounts the same figures as UpdateSummaryItems, but on the calling thread with no
        /// Invoke check and without aggregate counters. Its good counts subtract the bad-quality
        /// counters rather than the bad-item counters, and its percentages use float instead of
        /// double.
        /// </summary>
        private void UpdateSummaryItemsOld()
        {
            
                // Only TotalNumOfItems is written here, which is the total key that
                // InitializeSummaryItemsOld registers.
                if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.TotalNumOfItems))
                    m_SummaryRefernce[SummaryListViewItems.TotalNumOfItems].Text = this.itemCount.ToString();

            int badSources = 0;
            int badDestinations = 0;
            int sourcesWithBadQuality = 0;
            int destinationsWithBadQuality = 0;
            int sourcesWithUncertainQuality = 0;
            int destinationsWithUncertaintyQuality = 0;
            ulong virtualItemsUpdateCount = 0;
            foreach (EItem currentItem in m_virtualItemList)
            {
                virtualItemsUpdateCount += currentItem.Properties.UpdateCount;
                // Here EVirtualItem sides raise only the bad-item counts; the bad-quality and
                // uncertain counters come solely from non-virtual items.
                if (currentItem is EVirtualItem)
                {
                    EItem sourceItem = ((EVirtualItem)currentItem).InputItems.FirstOrDefault() as EItem;
                    EItem destinationItem = ((EVirtualItem)currentItem).DestinationItem;
                    if ((sourceItem.State != EItem.ItemState.Asynchronous ||
                        sourceItem.BState != Resource.BaseState.None || sourceItem.Server.BState != Resource.BaseState.None))
                        badSources++;
                    if ((destinationItem.State != EItem.ItemState.Asynchronous ||
                        destinationItem.BState != Resource.BaseState.None || destinationItem.Server.BState != Resource.BaseState.None))
                        badDestinations++;
                }
                else
                {
                    ItemInformation iInfo = GetItemInformation(currentItem as UAItem);
                    bool sourceBadItemAdded = false;
                    bool destinationBadItemAdded = false;
                    string bridgeStateText = iInfo.BridgeState;
                    EVirtualItem.eBridgeState parsedBridgeState;
                    if (string.IsNullOrEmpty(bridgeStateText))
                    {
                        parsedBridgeState = EVirtualItem.eBridgeState.BothDisconnected;
                    }
                    else
                        parsedBridgeState = (EVirtualItem.eBridgeState)Enum.Parse(typeof(EVirtualItem.eBridgeState), bridgeStateText, true);
                    switch (parsedBridgeState)// Process Bridge State
                    {
                        case EVirtualItem.eBridgeState.BothConnected:
                            break;

                        // A disconnected side raises only badSources or badDestinations, because
                        // this method keeps no aggregate counts.
                        case EVirtualItem.eBridgeState.SourceDisconnected:
                            if (!sourceBadItemAdded) badSources++;
                            sourceBadItemAdded = true;
                            break;

                        case EVirtualItem.eBridgeState.DestinationDisconnected:
                            if (!destinationBadItemAdded) badDestinations++;
                            destinationBadItemAdded = true;
                            break;

                        default:
                            if (!sourceBadItemAdded) badSources++;
                            if (!destinationBadItemAdded) badDestinations++;
                            sourceBadItemAdded = true;
                            destinationBadItemAdded = true;
                            break;
                    }

                    string currentBridgeStatusState = iInfo.BridgeStatus;
                    EVirtualItem.eBridgeStatus parsedBridgeStatus;
                    if (string.IsNullOrEmpty(currentBridgeStatusState))
                    {
                        parsedBridgeStatus = EVirtualItem.eBridgeStatus.BadBad;
                    }
                    else
                        parsedBridgeStatus = (EVirtualItem.eBridgeStatus)Enum.Parse(typeof(EVirtualItem.eBridgeStatus), currentBridgeStatusState, true);

                    if (parsedBridgeState == EVirtualItem.eBridgeState.BothConnected) //The item is not paused so we could process a bridge status
                    {
                        switch (parsedBridgeStatus) //Process bridge Statuses
                        {
                            case EVirtualItem.eBridgeStatus.GoodGood:
                                break;

                            // BadGood raises both the source bad count and sourcesWithBadQuality,
                            // while GoodBad raises only badDestinations. Any other status raises
                            // both bad counts, but among the quality counters it raises only
                            // destinationsWithBadQuality.
                            case EVirtualItem.eBridgeStatus.BadGood:
                                if (!sourceBadItemAdded) badSources++;
                                sourcesWithBadQuality++;
                                sourceBadItemAdded = true;
                                break;

                            case EVirtualItem.eBridgeStatus.GoodBad:
                                if (!destinationBadItemAdded) badDestinations++;
                                destinationBadItemAdded = true;
                                break;

                            default:
                                if (!sourceBadItemAdded) badSources++;
                                if (!destinationBadItemAdded) badDestinations++;
                                sourceBadItemAdded = true;
                                destinationBadItemAdded = true;
                                destinationsWithBadQuality++;
                                break;
                        }
                    }

                    int sourceQualityValue;
                    // Source thresholds are the same as in UpdateSummaryItems: below 192 counts as
                    // bad, above 192 counts as uncertain, and exactly 192 adds nothing.
                    if (int.TryParse(iInfo.SourceQuality, out sourceQualityValue))//Check for bad generic status
                    {
                        if (sourceQualityValue < 0xC0)//If the source is bad add bad returns
                        {
                            if (!sourceBadItemAdded) badSources++;
                            sourcesWithBadQuality++;
                            sourceBadItemAdded = true;
                            destinationBadItemAdded = true;
                        }
                        else if (sourceQualityValue > 0xC0)
                        {
                            sourcesWithUncertainQuality++;
                        }
                    }
                    else if(!iInfo.SourceQuality.ToLower().Contains("good"))
                    {
                        if (!sourceBadItemAdded) badSources++;
                        sourcesWithBadQuality++;
                        sourceBadItemAdded = true;
                        destinationBadItemAdded = true;
                    }

                    int destinationQualityValue;
                    if (int.TryParse(iInfo.DestinationQuality, out destinationQualityValue))//Check for bad returns
                    {
                        // The destination uses the same 0xC0 boundary as the source check above:
                        // below 192 counts as bad, above 192 counts as uncertain.
                        if (destinationQualityValue < 0xC0)
                        {
                            if (!destinationBadItemAdded) badDestinations++;
                            destinationsWithBadQuality++;
                            sourceBadItemAdded = true;
                            destinationBadItemAdded = true;
                        }
                        else if (destinationQualityValue > 0xC0)
                        {
                            destinationsWithUncertaintyQuality++;
                        }
                    }
                    else if(!iInfo.DestinationQuality.ToLower().Contains("good"))
                    {
                        if (!destinationBadItemAdded) badDestinations++;
                        destinationsWithBadQuality++;
                        sourceBadItemAdded = true;
                        destinationBadItemAdded = true;
                    }
                }
            }

            // Because bad-quality counters are subtracted here, an item counted only in
            // badSources, for example through SourceDisconnected with a "good" quality, still
            // counts as good. Example: itemCount 4, sourcesWithBadQuality 1 and
            // sourcesWithUncertainQuality 1 give 2 good, shown as "50%".
            int sourceGoodQualityCount = itemCount - sourcesWithUncertainQuality - sourcesWithBadQuality;
            int destinationGoodQualityCount = itemCount - destinationsWithUncertaintyQuality - destinationsWithBadQuality;

            // A zero itemCount shows 0% instead of dividing by zero.
            float sourceGoodQualityPercentage = itemCount == 0 ? 0 : (float)sourceGoodQualityCount / itemCount * 100;
            float destinationGoodQualityPercentage = itemCount == 0 ? 0 : (float)destinationGoodQualityCount / itemCount * 100;

            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceGoodQualityCount))
                m_SummaryRefernce[SummaryListViewItems.SourceGoodQualityCount].Text = sourceGoodQualityCount.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationGoodQualityCount))
                m_SummaryRefernce[SummaryListViewItems.DestinationGoodQualityCount].Text = destinationGoodQualityCount.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceBadItemCount))
                m_SummaryRefernce[SummaryListViewItems.SourceBadItemCount].Text = badSources.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationBadItemCount))
                m_SummaryRefernce[SummaryListViewItems.DestinationBadItemCount].Text = badDestinations.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceBadQualityCount))
                m_SummaryRefernce[SummaryListViewItems.SourceBadQualityCount].Text = sourcesWithBadQuality.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationBadQualityCount))
                m_SummaryRefernce[SummaryListViewItems.DestinationBadQualityCount].Text = destinationsWithBadQuality.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceUncertainItemCount))
                m_SummaryRefernce[SummaryListViewItems.SourceUncertainItemCount].Text = sourcesWithUncertainQuality.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationUncertainItemCount))
                m_SummaryRefernce[SummaryListViewItems.DestinationUncertainItemCount].Text = destinationsWithUncertaintyQuality.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceUncertainItemCount))
                m_SummaryRefernce[SummaryListViewItems.SourceUncertainItemCount].Text = sourcesWithUncertainQuality.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationUncertainItemCount))
                m_SummaryRefernce[SummaryListViewItems.DestinationUncertainItemCount].Text = destinationsWithUncertaintyQuality.ToString();
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.SourceGoodQualityPercentage))
                m_SummaryRefernce[SummaryListViewItems.SourceGoodQualityPercentage].Text = sourceGoodQualityPercentage.ToString("0.##") + "%";
            if (m_SummaryRefernce.ContainsKey(SummaryListViewItems.DestinationGoodQualityPercentage))
                m_SummaryRefernce[SummaryListViewItems.DestinationGoodQualityPercentage].Text = destinationGoodQualityPercentage.ToString("0.##") + "%";
        }

        /// <summary>
        /// Builds the default column layout keyed by header text. Each Column carries the header, a
        /// pixel width and an ItemID naming the item field it shows. For an Embedded server the
        /// source headers drop their "Source " prefix, and the switch at the end sets every
        /// destination column's width to 0. ServiceMonitor and any other server type keep all
        /// widths as listed. Each header name appears once in either mode, so Dictionary.Add does
        /// not throw on a repeated key.
        /// </summary>
        private Dictionary<string, Column> CreateDefaultColumnSetup()
        {
            Dictionary<string, Column> columnSetup = new Dictionary<string, Column>();
            Column column = new Column();
            column.ColumnName = "Type";
            column.ColumnWidth = 60;
            column.ItemID = "BridgeState";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Status";
            column.ColumnWidth = 60;
            column.ItemID = "BridgeStatus";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Direction";
            column.ColumnWidth = 60;
            column.ItemID = "Direction";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            // The header text is also the dictionary key, so for an Embedded server this column is
            // stored under "Item ID" rather than "Source Item ID".
            column.ColumnName = ServerCreator.UAServerType == UAServerCreator.ServerType.Embedded ? "Item ID" : "Source Item ID";
            column.ColumnWidth = 60;
            column.ItemID = "SourceItemID";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Destination Item ID";
            column.ColumnWidth = 60;
            column.ItemID = "DestinationItemID";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = ServerCreator.UAServerType == UAServerCreator.ServerType.Embedded ? "Item Name" : "Source Item Name";
            column.ColumnWidth = 60;
            column.ItemID = "SourceName";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Destination Item Name";
            column.ColumnWidth = 60;
            column.ItemID = "DestinationName";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = ServerCreator.UAServerType == UAServerCreator.ServerType.Embedded ? "Value" : "Source Value";
            column.ColumnWidth = 60;
            column.ItemID = "SourceValue";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Destination Value";
            column.ColumnWidth = 60;
            column.ItemID = "DestinationValue";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = ServerCreator.UAServerType == UAServerCreator.ServerType.Embedded ? "TimeStamp" : "Source TimeStamp";
            column.ColumnWidth = 60;
            column.ItemID = "SourceTimeStamp";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Destination TimeStamp";
            column.ColumnWidth = 60;
            column.ItemID = "DestinationTimeStamp";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = ServerCreator.UAServerType == UAServerCreator.ServerType.Embedded ? "Quality" : "Source Quality";
            column.ColumnWidth = 60;
            column.ItemID = "SourceQuality";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Destination Quality";
            column.ColumnWidth = 60;
            column.ItemID = "DestinationQuality";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = ServerCreator.UAServerType == UAServerCreator.ServerType.Embedded ? "Computer" : "Source Computer";
            // Widths are in pixels; most columns start at 60, and the computer and server columns
            // are given set widths of their own.
            column.ColumnWidth = 106;
            column.ItemID = "SourceComputer";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Destination Computer";
            column.ColumnWidth = 125;
            column.ItemID = "DestinationComputer";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = ServerCreator.UAServerType == UAServerCreator.ServerType.Embedded ? "Server" : "Source Server";
            column.ColumnWidth = 71;
            column.ItemID = "SourceServer";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Destination Server";
            column.ColumnWidth = 60;
            column.ItemID = "DestinationServer";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Update Rate";
            column.ColumnWidth = 60;
            column.ItemID = "UpdateRate";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Update Count";
            column.ColumnWidth = 60;
            column.ItemID = "UpdateCount";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = ServerCreator.UAServerType == UAServerCreator.ServerType.Embedded ? "Data Type" : "Source Data Type";
            column.ColumnWidth = 60;
            column.ItemID = "SourceDatatype";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Destination Data Type";
            column.ColumnWidth = 60;
            column.ItemID = "DestinationDatatype";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Enabled";
            column.ColumnWidth = 60;
            column.ItemID = "Enabled";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Paused";
            column.ColumnWidth = 60;
            column.ItemID = "Paused";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Archive";
            column.ColumnWidth = 60;
            column.ItemID = "DestinationServer";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Buffer Queue Size";
            // Buffer Queue Size is created with width 0 for every server type, so its header takes
            // no visible space until it is widened.
            column.ColumnWidth = 0;
            column.ItemID = "BufferQueueSize";
            columnSetup.Add(column.ColumnName, column);

            column = new Column();
            column.ColumnName = "Alarm";
            column.ColumnWidth = 60;
            column.ItemID = "Trigger";
            columnSetup.Add(column.ColumnName, column);

            // The keys used below are the destination headers, which are the same in every mode. A
            // key missing from the dictionary would make the indexer throw KeyNotFoundException.
            switch (ServerCreator.UAServerType)
            {
                case UAServerCreator.ServerType.ServiceMonitor:
                    break;

                case UAServerCreator.ServerType.Embedded:
                    columnSetup["Destination Computer"].ColumnWidth = 0;
                    columnSetup["Destination Server"].ColumnWidth = 0;
                    columnSetup["Destination Item ID"].ColumnWidth = 0;
                    columnSetup["Destination Item Name"].ColumnWidth = 0;
                    columnSetup["Destination Value"].ColumnWidth = 0;
                    columnSetup["Destination TimeStamp"].ColumnWidth = 0;
                    columnSetup["Destination Quality"].ColumnWidth = 0;
                    columnSetup["Destination Data Type"].ColumnWidth = 0;
                    break;
            }

            return columnSetup;
        }

        /// <summary>
        /// Replaces all headers of lv_VirtualBridge with one header per entry, in the dictionary's
        /// enumeration order. The column name is used as both the header text and its Name, so
        /// headers can be looked up by key, and a width of 0 leaves a column present but collapsed.
        /// BeginUpdate and EndUpdate suspend repainting while the columns are rebuilt, and
        /// EndUpdate must follow to resume drawing.
        /// </summary>
        public void SetColumns(Dictionary<string, Column> columnSetup)
        {
            lv_VirtualBridge.BeginUpdate();
            lv_VirtualBridge.Columns.Clear();
            foreach (KeyValuePair<string, Column> column in columnSetup)
            {
                ColumnHeader header = new ColumnHeader();
                header.Text = column.Value.ColumnName;
                header.Width = column.Value.ColumnWidth;
                header.Name = column.Value.ColumnName;
                lv_VirtualBridge.Columns.Add(header);
            }

            lv_VirtualBridge.EndUpdate();
        }

        

        /// <summary>
        /// Sets up the tab from whichever of ServerCreator or ServerManager was supplied, with
        /// ServerCreator taking priority when both are set. It then runs the shared steps:
        /// InitializeServerCreator, SetGui and the column layout. If neither is set, it throws
        /// before any of those steps run.
        /// </summary>
        public void InitializeManagers()
        {
            if (ServerCreator != null)
            {
                // A new UAServerManager is built only for a non-empty rooted ServiceDirectory,
                // such as "C:\Services\UA" but not "Services\UA". Otherwise ServerManager keeps
                // its current value, which may be null.
                if (!string.IsNullOrEmpty(ServerCreator.ServiceDirectory) && Path.IsPathRooted(ServerCreator.ServiceDirectory))
                {
                    ServerManager = new UAServerManager(ServerCreator);
                }

                // On this path InitializeServerManager runs before ServerCreator.Install, while
                // the ServerManager path below installs first.
                InitializeServerManager();
                ServerCreator.Install();
            }
            else if (ServerManager != null)
            {
                // The creator is taken from the manager so that Install and the shared steps after
                // the if-chain have a ServerCreator to work on.
                ServerCreator = ServerManager.ServerCreator;
                ServerCreator.Install();
                InitializeServerManager();

                // The configuration label and the optional automatic Connect are applied only when
                // the tab was given a ServerManager without a ServerCreator.
                lbl_Configuration.Text = ServerManager.RunningAsService ? "Windows service" : "Not Windows service";
                if (ServerManager.AutoStart) ServerManager.Connect();
            }
            else
            {
                throw new ArgumentException("The BridgeTab was not initialized properly.  It requires either a ServerCreator or a ServerManager in order to be initialized.");
            }

            InitializeServerCreator();

            SetGui();

            // The setup is stored in ColumnSetup, applied to lv_VirtualBridge through SetColumns,
            // and then passed to SaveColumnSetup.
            ColumnSetup = LoadColumnSetup();
            SetColumns(ColumnSetup);
            SaveColumnSetup(ColumnSetup);
        }
    }
}
