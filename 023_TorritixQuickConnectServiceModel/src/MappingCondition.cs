/*
 * Holds two value generation rules, one per connection of the owning linked object-types pair, and
 * exposes them through an indexer keyed by connection id. The accessor resolves an id by comparing
 * it with the parent pair's Connection1Id, then its Connection2Id, so if both ids are equal the
 * first slot is always used. An id matching neither throws. Setting a rule needs a non-null
 * InnerRule unless the rule itself is null.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class MappingCondition
    {
        private readonly LinkedObjectTypesPair parent;

        private Guid id;
        private ValueGenerationRule system1Rule;
        private ValueGenerationRule system2Rule;

        private readonly IValueRuleAccessor valueRuleAccessor;

        /// <summary>
        /// Starts with no rule for either connection and a freshly generated id.
        /// </summary>
        public MappingCondition(LinkedObjectTypesPair parent)
            : this(parent, null, null)
        {
        }

        internal MappingCondition(LinkedObjectTypesPair parent, ValueGenerationRule system1Rule, ValueGenerationRule system2Rule)
            : this(parent, Guid.NewGuid(), system1Rule, system2Rule)
        {
        }

        internal MappingCondition(LinkedObjectTypesPair parent, Guid id, ValueGenerationRule system1Rule, ValueGenerationRule system2Rule)
        {
            this.parent = parent;
            this.id = id;
            // The accessor keeps a reference back to this instance, so reads and writes through
            // ValueRule go straight to the two rule fields below.
            this.valueRuleAccessor = new ValueRuleAccessor(this);

            this.system1Rule = system1Rule;
            this.system2Rule = system2Rule;
        }

        public Guid Id
        {
            get
            {
                return id;
            }
            // Only internal code can replace the id after construction.
            internal set
            {
                id = value;
            }
        }

        public IValueRuleAccessor ValueRule
        {
            get
            {
                return valueRuleAccessor;
            }
        }

        internal LinkedObjectTypesPair Parent
        {
            get { return parent; }
        }

        #region Inner classes

        public interface IValueRuleAccessor
        {
            ValueGenerationRule this[Guid connectionId] { get; set; }
        }

        private class ValueRuleAccessor : IValueRuleAccessor
        {
            private readonly MappingCondition parent;

            public ValueRuleAccessor(MappingCondition parent)
            {
                this.parent = parent;
            }

            public ValueGenerationRule this[Guid connectionId]
            {
                get
                {
                    // Connection ids are read from the parent pair on each access, so a change to
                    // the pair's ids changes which slot an id selects.
                    if (Equals(parent.parent.Connection1Id, connectionId))
                    {
                        return parent.system1Rule;
                    }
                    else if (Equals(parent.parent.Connection2Id, connectionId))
                    {
                        return parent.system2Rule;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("connectionId");
                    }
                }
                set
                {
                    // A null value is allowed and clears the slot. The inner-rule check runs
                    // before the id lookup, so an invalid rule with an unknown id raises
                    // ArgumentException rather than ArgumentOutOfRangeException.
                    if (value != null && value.InnerRule == null)
                    {
                        throw new ArgumentException("invalid value rule", "value.InnerRule");
                    }
                    if (Equals(parent.parent.Connection1Id, connectionId))
                    {
                        parent.system1Rule = value;
                    }
                    else if (Equals(parent.parent.Connection2Id, connectionId))
                    {
                        parent.system2Rule = value;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("connectionId");
                    }
                }
            }
        }

        #endregion
    }
}
