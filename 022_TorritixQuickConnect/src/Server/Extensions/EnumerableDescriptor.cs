/*
 * Pairs a non-generic sequence with its element type, so code holding only IEnumerable still knows
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Server.Extensions
{
    internal class EnumerableDescriptor
    {
        public Type ResultType { get; private set; }

        public IEnumerable Enumerable { get; private set; }

        public EnumerableDescriptor(Type resultType, IEnumerable enumerable) 
        {
            ResultType = resultType;
            Enumerable = enumerable;
        }

        /// <summary>
        /// T, not the items' runtime types, gives the element type.
        /// </summary>
        public static EnumerableDescriptor Create<T>(IEnumerable<T> enumerable) 
        {
            return new EnumerableDescriptor(typeof (T), enumerable);
        }

    }
}
