namespace Resources
{
    public interface IAlarmsConditions
    {
        /// <summary>
        /// The refresh resends current condition states for the area.
        /// </summary>
        void ConditionRefresh(UAItem area);

        /// <summary>
        /// The unsubscribe flag makes this same call remove the subscription rather than add one.
        /// </summary>
        void SubscribeToAllEvents(EBranch area, bool unsubscribe);

        /// <summary>
        /// sourceId is an object, so it can carry any identifier type the source uses.
        /// </summary>
        void SubscribeToEvents(object sourceId, uint subscriptionId, EBranch area, bool unsubscribe);

        /// <summary>
        /// Adds an event ref id to _outstandingReportsonAlarms & sets the sourceparent path
        /// </summary>
        /// <param name="area"></param>
        /// <param name="unsubscribe"></param>
        EItem SubscribeToEvents(EBranch area, bool unsubscribe);
    }
}
