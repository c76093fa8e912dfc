/*
 * Builds a tree of search conditions and renders it to a SQL condition string through an
 * ISqlFormatter. Each static factory first validates the operator and then fills a fresh instance.
 * An instance is one of three kinds: a comparison (column, value, type), an And/Or composite of
 * sub-conditions, or an In/NotIn clause over a value list. BuildCondition walks the tree
 * recursively and maps the local operator and value-type enums onto VI.DB's CompareOperator and
 * ValType. When a prototype object is given, parts that name a column it lacks render as null and
 * composites drop them, so one tree can serve tables with different column sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VI.Base;
using VI.DB;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    public class OimSearchCondition
    {
        /// <summary>
        /// Decides which of the three kinds the instance is; BuildCondition switches on it to
        /// choose which of the other fields to read.
        /// </summary>
        protected OimSearchOperator _operator;

        // for comparison
        protected string _column;
        protected object _value;
        protected OimValType _type;

        // for compositions
        protected OimSearchCondition[] _subConditions = new OimSearchCondition[0];

        /// <summary>
        /// Protected, so instances come from the factories or from subclasses, which can reuse the
        /// protected Validate and Fill helpers.
        /// </summary>
        protected OimSearchCondition()
        {
        }

        #region static constructors methods

        /// <summary>
        /// Validation runs before any instance exists, so a non-comparison operator such as And
        /// throws ArgumentException and nothing is built.
        /// </summary>
        public static OimSearchCondition CreateComparison(string columnName, OimSearchOperator op, object value, OimValType type)
        {
            ValidateComparisonOperator(op);
            var retVal = new OimSearchCondition();
            FillComparison(retVal, columnName, op, value, type);
            return retVal;
        }

        public static OimSearchCondition CreateComposite(OimSearchOperator op, params OimSearchCondition[] subconditions)
        {
            ValidateCompositeOperator(op);
            var retVal = new OimSearchCondition();
            FillComposite(retVal, op, subconditions);
            return retVal;
        }

        /// <summary>
        /// The params array is passed on as IEnumerable, so CreateClause("Id", In, Int, 1, 2)
        /// stores the array {1, 2} as the value list.
        /// </summary>
        public static OimSearchCondition CreateClause(string columnName, OimSearchOperator op, OimValType type, params object[] values)
        {
            return CreateClause(columnName, op, type, values as IEnumerable);
        }

        public static OimSearchCondition CreateClause(string columnName, OimSearchOperator op, OimValType type, IEnumerable values)
        {
            ValidateClauseOperator(op);
            var retVal = new OimSearchCondition();
            FillClause(retVal, columnName, op, type, values);
            return retVal;
        }
        #endregion

        public OimSearchOperator Operator { get { return _operator; } }

        /// <summary>
        /// Returns the SQL text for this condition, or null when the condition should be left out.
        /// That happens for a column missing from the prototype, an In/NotIn clause with a null
        /// value list, or an operator outside the handled cases. A null prototype turns the column
        /// check off.
        /// </summary>
        public virtual string BuildCondition(ISqlFormatter context, ISingleDbObject prototype)
        {
            switch (_operator)
            {
                case OimSearchOperator.Equal:
                case OimSearchOperator.NotEqual:
                case OimSearchOperator.LowerThan:
                case OimSearchOperator.GreaterThan:
                case OimSearchOperator.Like:
                case OimSearchOperator.LowerOrEqual:
                case OimSearchOperator.GreaterOrEqual:
                case OimSearchOperator.BitsSet:
                case OimSearchOperator.NotLike:
                case OimSearchOperator.BitsNotSet:
                    // skip the condition if there is no such table column in the condition
                    if (prototype != null && !prototype.Columns.Contains(_column))
                    {
                        return null;
                    }
                    return context.Comparison(_column, _value, GetNativeType(_type), GetNativeOperator(_operator));

                case OimSearchOperator.And:
                    // From VI.DB.Entities.MultipleTableCondition.BuildConditionString() code - it joins sub-parts
                    // only with non-empty values
                    var andSubparts = new List<string>();
                    // Null sub-conditions, and sub-conditions that render as null or empty, are
                    // dropped before joining. For example, And(Equal on A, Equal on a column the
                    // prototype lacks) passes only the A comparison to AndRelation.
                    foreach (var subCondition in _subConditions)
                    {
                        if (subCondition != null)
                        {
                            var subPart = subCondition.BuildCondition(context, prototype);
                            if (!string.IsNullOrEmpty(subPart))
                            {
                                andSubparts.Add(subPart);
                            }
                        }
                    }
                    return context.AndRelation(andSubparts.ToArray());

                // Same filtering as And, joined with OrRelation instead.
                case OimSearchOperator.Or:
                    var orSubparts = new List<string>();
                    foreach (var subCondition in _subConditions)
                    {
                        if (subCondition != null)
                        {
                            var subPart = subCondition.BuildCondition(context, prototype);
                            if (!string.IsNullOrEmpty(subPart))
                            {
                                orSubparts.Add(subPart);
                            }
                        }
                    }
                    return context.OrRelation(orSubparts.ToArray());

                case OimSearchOperator.In:
                    // A null value list produces no clause at all rather than an empty IN.
                    if ((prototype != null && !prototype.Columns.Contains(_column)) || _value == null)
                    {
                        return null;
                    }
                    // Lists stored through FillClause reach this branch as IEnumerable; a value
                    // that is not enumerable goes to the single-object InClause overload.
                    if (_value is IEnumerable)
                    {
                        return context.InClause(_column, GetNativeType(_type), _value as IEnumerable);
                    }
                    return context.InClause(_column, GetNativeType(_type), _value);

                case OimSearchOperator.NotIn:
                    if ((prototype != null && !prototype.Columns.Contains(_column)) || _value == null)
                    {
                        return null;
                    }
                    if (_value is IEnumerable)
                    {
                        // NotInClause works with params, so we need to make it one object.
                        return context.NotInClause(_column, GetNativeType(_type), _value as IEnumerable);
                    }
                    return context.NotInClause(_column, GetNativeType(_type), _value);

                default:
                    return null;
            }
        }

        #region static parts of constructors

        /// <summary>
        /// Accepts exactly the ten operators that GetNativeOperator maps and throws
        /// ArgumentException for any other, so the comparison branch of BuildCondition never
        /// reaches GetNativeOperator's default.
        /// </summary>
        protected static void ValidateComparisonOperator(OimSearchOperator op)
        {
            switch (op)
            {
                case OimSearchOperator.Equal:
                case OimSearchOperator.NotEqual:
                case OimSearchOperator.LowerThan:
                case OimSearchOperator.GreaterThan:
                case OimSearchOperator.Like:
                case OimSearchOperator.LowerOrEqual:
                case OimSearchOperator.GreaterOrEqual:
                case OimSearchOperator.BitsSet:
                case OimSearchOperator.NotLike:
                case OimSearchOperator.BitsNotSet:
                    break;
                default:
                    throw new ArgumentException("op");
            }
        }

        /// <summary>
        /// Writes straight into the given instance's protected fields, so a subclass can fill an
        /// instance it created itself.
        /// </summary>
        protected static void FillComparison(
            OimSearchCondition condition,
            string columnName,
            OimSearchOperator op,
            object value,
            OimValType type)
        {
            condition._column = columnName;
            condition._value = value;
            condition._type = type;
            condition._operator = op;
        }

        protected static void ValidateCompositeOperator(OimSearchOperator op)
        {
            switch (op)
            {
                case OimSearchOperator.And:
                case OimSearchOperator.Or:
                    break;
                default:
                    throw new ArgumentException("op");
            }
        }

        /// <summary>
        /// Stores the caller's array as given; the sub-conditions are not checked or rendered until
        /// BuildCondition runs.
        /// </summary>
        protected static void FillComposite(
            OimSearchCondition condition,
            OimSearchOperator op,
            params OimSearchCondition[] subconditions)
        {
            condition._operator = op;
            condition._subConditions = subconditions;
        }


        protected static void ValidateClauseOperator(OimSearchOperator op)
        {
            switch (op)
            {
                case OimSearchOperator.In:
                case OimSearchOperator.NotIn:
                    break;
                default:
                    throw new ArgumentException("op");
            }
        }

        /// <summary>
        /// Forwards the params array as IEnumerable, so both overloads store their values the same
        /// way.
        /// </summary>
        protected static void FillClause(
            OimSearchCondition condition,
            string columnName,
            OimSearchOperator op,
            OimValType type,
            params object[] values)
        {
            FillClause(condition, columnName, op, type, values as IEnumerable);
        }

        protected static void FillClause(
            OimSearchCondition condition,
            string columnName,
            OimSearchOperator op,
            OimValType type,
            IEnumerable values)
        {
            condition._column = columnName;
            condition._operator = op;
            condition._type = type;
            condition._value = values;
        }
        #endregion

        /// <summary>
        /// One-to-one mapping onto VI.DB's CompareOperator. Composite and clause operators fall to
        /// the throw, so only the comparison branch calls this method.
        /// </summary>
        private static CompareOperator GetNativeOperator(OimSearchOperator op)
        {
            switch (op)
            {
                case OimSearchOperator.Equal:
                    return CompareOperator.Equal;

                case OimSearchOperator.NotEqual:
                    return CompareOperator.NotEqual;

                case OimSearchOperator.LowerThan:
                    return CompareOperator.LowerThan;

                case OimSearchOperator.GreaterThan:
                    return CompareOperator.GreaterThan;

                case OimSearchOperator.Like:
                    return CompareOperator.Like;

                case OimSearchOperator.LowerOrEqual:
                    return CompareOperator.LowerOrEqual;

                case OimSearchOperator.GreaterOrEqual:
                    return CompareOperator.GreaterOrEqual;

                case OimSearchOperator.BitsSet:
                    return CompareOperator.BitsSet;

                case OimSearchOperator.NotLike:
                    return CompareOperator.NotLike;

                case OimSearchOperator.BitsNotSet:
                    return CompareOperator.BitsNotSet;

                default:
                    throw new ArgumentException("op");
            }
        }

        /// <summary>
        /// One-to-one mapping onto VI.DB's ValType for the eleven handled types. The factories do
        /// not check the type, so an unmapped value throws ArgumentException only when the
        /// condition is built, not when it is created.
        /// </summary>
        private static ValType GetNativeType(OimValType type)
        {
            switch (type)
            {
                case OimValType.Bool:
                    return ValType.Bool;

                case OimValType.Int:
                    return ValType.Int;

                case OimValType.Long:
                    return ValType.Long;

                case OimValType.Double:
                    return ValType.Double;

                case OimValType.Decimal:
                    return ValType.Decimal;

                case OimValType.Date:
                    return ValType.Date;

                case OimValType.String:
                    return ValType.String;

                case OimValType.Binary:
                    return ValType.Binary;

                case OimValType.Byte:
                    return ValType.Byte;

                case OimValType.Short:
                    return ValType.Short;

                case OimValType.Text:
                    return ValType.Text;

                default:
                    throw new ArgumentException("type");
            }
        }
    }
}
