/*
 * Enumerates trigger conditions and outcomes in one serializable list whose numbers follow
 * declaration order, from 0 to 33, so inserting a name shifts every later number.
 */
using System;

namespace CommonInterfaces
{
    [Serializable]
    public enum TriggerEvent
    {
        NoValueChange, ValueChange, ValueEqualTo, ValueOutOfRange, Disconnected,
        BadQuality, UncertainQuality, Good, 
        TriggerCleared, ValueChangeEqTo, ValufeChangeOutOfRange,
        TriggerTriggeredBecauseItemWentDisconnected, TriggerTriggeredBecauseValueChanged,
        TriggerTriggeredBecauseValueEqualCriteria, TriggerTriggeredBecauseValueMatchingSpecifiedInequalityChanged,
        TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameTrue,
        TriggerTriggeredBecauseValueMatchingSpecifiedQualityBecameUncertain,
        TriggerTriggeredBecauseValueRemainedUnchangedForSpecifiedNumberOfSeconds,
        /// <summary>
        /// OnNoChange to OnGood mirror the first eight names in the same order at 18 to 25, each 18
        /// above its counterpart; OnWrite through OnHC take 26 to 33.
        /// </summary>
        OnNoChange, OnValueChanged, OnValueEqualTo, OnValueOutOfRange, OnDisconnected, OnBadQuality,
        OnUncertainQuality, OnGood,
        OnWrite, OnTrue, OnFalse, OnChange, OnLowToHigh, OnHighToLow, OnLC, OnHC,
    }
}
