using System;

namespace OracleInternal.Common
{
    // Transition table that holds day light saving transitions.
    // Represented as an array of structures in-order to provide encapsulation and use with the following class (ZoneValue).
    [Serializable]
    internal struct Transitions {
        internal DateTime m_dateTimeInUtc; // In UTC.
        internal DateTime m_dateTimeInLocal; // In local (region) time.
        /// <summary>
        /// TimeSpan is signed, so a negative offset needs no separate sign field.
        /// </summary>
        internal TimeSpan m_hourOffset; // Start time. Can be negative in Southern hemisphere.
        internal byte m_dst;// TimeDesignator.ADT --> Atlantic, TimeDesignator.UTC --> UTC, TimeDesignator.GDT --> Greenland.
        internal TimeSpan m_dstDuration; // Region + applicable. E.g. -7:00(Region) + 1:00(DST) = -6:00(MST).
    }

    // Zone structure holding a transition set.
    // This layer of encapsulation is necessary for the GetData call into the backend through the native marshalling layer.
    // Cannot be accomplished with a standard array of values.
    [Serializable]
    internal struct ZoneValue {
        /// <summary>
        /// Transitions is a struct, so elements are stored inline and reading one yields a copy.
        /// The array is null until assigned.
        /// </summary>
        internal Transitions[] m_transitions;
    }
}
