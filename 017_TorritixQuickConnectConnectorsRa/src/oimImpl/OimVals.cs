/*
 * Defines the value types and search operators used to describe attribute values and filter
 * conditions.
 */
using System;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl {
    public enum OimValType {
        Bool,
        Int,
        Long,
        Double,
        Decimal,
        Date,
        String,
        Binary,
        Byte,
        Short,
        Text
    }

    /// <summary>
    /// Mixes comparison and pattern operators with And and Or for joining conditions, and the bit
    /// tests BitsSet and BitsNotSet.
    /// </summary>
    public enum OimSearchOperator {
        In,
        NotIn,
        And,
        Or,
        Equal,
        NotEqual,
        LowerThan,
        GreaterThan,
        Like,
        LowerOrEqual,
        GreaterOrEqual,
        BitsSet,
        NotLike,
        BitsNotSet
    }
}
