using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Configuration.Data.Complex;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Project.Configuration.Data.Complex
{
    [Serializable()]
    public class AggregateDataPoint : ConfigurationDataPoint, IAggregateDataPoint
    {
        /// <summary>
        /// A reference to the central instance of the ILiveDataPoints collection in the current Engine instance; only for internal use
        /// </summary>
        [NonSerialized]
        public static ILiveDataPoints LiveDataPointsCollection;
        /// <summary>
        /// Reference to a matching <see cref="ILiveDataPoint"/>, searching through the global collection
        /// </summary>
        [NonSerialized]
        private ILiveDataPoint _LiveDataPointReference;

        public AggregateDataPoint()
        {
            ObjectType = DataPointObjectType.Aggregate;
        }

        internal AggregateDataPoint(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
                // If the field is missing, only a warning is logged and Rules stays an empty
                // array, so the result type is Undefined.
                _Rules = (IAggregationRule[])FieldData.GetValue("_Rules", typeof(IAggregationRule[]));
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry(
                    string.Concat("Error while deserializing object of type ", GetType().FullName, ", .NET exception raised: ", ex.Message),
                    EventLogEntryType.Warning);
            }
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo FieldData,
            System.Runtime.Serialization.StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_Rules", _Rules);
        }
 
        /// <summary>
        /// Creates a new runtime-relevant live data point of the respective type
        /// </summary>
        public override ILiveDataPoint CreateLiveDataPoint(ref int RemainingLicenseCredits)
        {
            ILiveDataPoint mNewlyCreatedLiveDataPoint = null;

            // just create the data point if the license capacities allow it
            if (RemainingLicenseCredits >= LicenseCredits)
            {
                RemainingLicenseCredits -= LicenseCredits;

                mNewlyCreatedLiveDataPoint = ObjectFactory.CreateInstance<ILiveDataPoint>();
                mNewlyCreatedLiveDataPoint.OPCTag = OPCTag;
                mNewlyCreatedLiveDataPoint.Formula = Formula;
                mNewlyCreatedLiveDataPoint.LegacyIndex = LegacyIndex;
                mNewlyCreatedLiveDataPoint.DatabaseID = DatabaseID;
                mNewlyCreatedLiveDataPoint.ConfigReference = this;
                mNewlyCreatedLiveDataPoint.AdoptIDfromOPCTag();

                // resolve the references
                foreach (AggregationRule mLoopRule in Rules)
                {
                    // Dropping the cached rule reference makes the next read look up the source in
                    // the current live collection again.
                    mLoopRule._RuleDataPointReference = null;
                    if (!_AggregateReferenceLookup.ContainsKey(mLoopRule.DataPointID))
                    {
                        _AggregateReferenceLookup[mLoopRule.DataPointID] = new List<IAggregateDataPoint>();
                    }
                    // Calling this again for the same point adds it to the list again, because
                    // nothing checks whether it is already there.
                    _AggregateReferenceLookup[mLoopRule.DataPointID].Add(this);
                }

                // reset
                _LiveDataPointReference = null;
                
            }

            
            
            return mNewlyCreatedLiveDataPoint;
        }

        /// <summary>
        /// Resets all existing aggregate references
        /// </summary>
        public static void ClearAggregateReferences()
        {
            // This replaces the static lookup, which all aggregate points share, so it has to run
            // before any rebuild or creation pass. Otherwise stale or repeated entries carry over.
            _AggregateReferenceLookup = new Dictionary<string, List<IAggregateDataPoint>>();
        }

        /// <summary>
        /// Rebuilds the aggregate references from the provided project configuration
        /// </summary>
        public static void RebuildAggregateReferences(IConfigurationDataPoints ConfigurationDataPoints)
        {
            IEnumerable<IAggregateDataPoint> mAggregatePoints =
                from p in ConfigurationDataPoints.Items.Values
                where p is IAggregateDataPoint
                select p as IAggregateDataPoint;

            // The cast relies on every IAggregateDataPoint in the configuration being an
            // AggregateDataPoint and every rule being an AggregationRule.
            foreach (AggregateDataPoint mLoopPoint in mAggregatePoints)
            {
                foreach (AggregationRule mLoopRule in mLoopPoint.Rules)
                {
                    mLoopRule._RuleDataPointReference = null;
                    if (!_AggregateReferenceLookup.ContainsKey(mLoopRule.DataPointID))
                    {
                        _AggregateReferenceLookup[mLoopRule.DataPointID] = new List<IAggregateDataPoint>();
                    }
                    _AggregateReferenceLookup[mLoopRule.DataPointID].Add(mLoopPoint);
                }
            }
        }

        /// <summary>
        /// Assigns all existing aggregate references in the native data points collection to the provided collection instance and sets them based upon the original references
        /// </summary>
        public static void AssignAggregateReferences(ILiveDataPoints LiveDataPoints)
        {
            // Rules and aggregates resolve their live references through this static field, so it
            // must be assigned before any reference is read.
            LiveDataPointsCollection = LiveDataPoints;

            foreach (KeyValuePair<string, List<IAggregateDataPoint>> mLoopLookup in _AggregateReferenceLookup)
            {
                ILiveDataPoint mReferencedPoint = LiveDataPointsCollection.GetDataPoint(mLoopLookup.Key);
                // A source ID with no live point, for example one skipped because of the credit
                // budget, is passed over and gets no aggregate references.
                if (mReferencedPoint != null)
                {
                    // This overwrites any earlier array on the live point with a snapshot of the
                    // current list.
                    mReferencedPoint.AggregateReferences = mLoopLookup.Value.ToArray();
                }
            }
        }

        /// <summary>
        /// Accesses or assigns aggregation rules
        /// </summary>
        public IAggregationRule[] Rules
        {
            get
            {
                return _Rules;
            }
            set
            {
                _Rules = value;
                _RecordItemChange("Rules", value);
            }
        }
        /// <summary>
        /// The set aggregation rules for this parameter
        /// </summary>
        private IAggregationRule[] _Rules = new IAggregationRule[0];
        /// <summary>
        /// Reference to a matching <see cref="ILiveDataPoint"/>, searching through the global collection
        /// </summary>
        public ILiveDataPoint LiveDataPointReference
        {
            get
            {
                try
                {
                    if (_LiveDataPointReference == null)
                    {
                        // If the collection has not been assigned yet, the exception is stored and
                        // null is returned. The lookup is then tried again on the next read.
                        _LiveDataPointReference = LiveDataPointsCollection.GetDataPoint(ID);
                    }
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }

                return _LiveDataPointReference;
            }
        }
        /// <summary>
        /// Retrieves the result type of this aggregate point
        /// </summary>
        public AggregationResultType ResultType
        {
            get
            {
                if (Rules == null || Rules.Length == 0)
                    return AggregationResultType.Undefined;
                else
                {
                    // The first rule's combination has no operator in front of it in a boolean
                    // expression, so the type comes from the second rule when there is one. Only
                    // Add, Divide, Minimum, Multiply and Subtract give a numeric result; every
                    // other operation is treated as boolean.
                    switch (Rules.Length == 1 ?
                        Rules[0].RuleCombination :
                        Rules[1].RuleCombination)
                    {
                        case AggregationOperation.Add:
                        case AggregationOperation.Divide:
                        case AggregationOperation.Minimum:
                        case AggregationOperation.Multiply:
                        case AggregationOperation.Subtract:
                            return AggregationResultType.Numeric;
                        default:
                            return AggregationResultType.Boolean;
                    }
                }
            }
        }

        /// <summary>
        /// The expression that is constructed according to the respective combinations and values; if an array of explicity values is provided, those will be used instead of actual ones
        /// </summary>
        public string GetExpression(string[] ExplicitValues)
        {
            // create a new expression
            StringBuilder mStringBuilder = new StringBuilder();
            AggregationResultType mResultType = ResultType;
            // In a numeric expression every rule, including the first, is written with its own
            // combination literal in front of it.
            bool mFirstLoopRule = mResultType == AggregationResultType.Boolean; // at Boolean results the first rule is not preceded by the combination operation, at numeric ones all rules are
            bool mConditionalRule = false;
            // ExplicitValues, when given, is indexed in step with Rules, so it must have at least
            // as many entries as there are rules.
            for (int i = 0; i < Rules.Length; i++)
            {
                double mLoopRuleValue = Rules[i].Evaluate(ExplicitValues != null ? ExplicitValues[i] : null);

                if (Rules.Length == 1) // there are no conditional rules on separate values
                {
                    mConditionalRule = Rules[i].RuleCombination == AggregationOperation.IfLess ||
                        Rules[i].RuleCombination == AggregationOperation.IfMore;
                }
                else
                {
                    // With several rules, a value is written as True/False when the rule after it
                    // compares with IfLess or IfMore. The last rule keeps the flag from the step
                    // before.
                    if (i + 1 < Rules.Length) // conditional flag is checked for the next value
                        mConditionalRule = Rules[i + 1].RuleCombination == AggregationOperation.IfLess ||
                            Rules[i + 1].RuleCombination == AggregationOperation.IfMore;
                }

                mStringBuilder.Append(
                        string.Format("{0}{1}{2}{3}",
                            mFirstLoopRule ? string.Empty : Rules[i].RuleCombination.GetStringLiteral(),
                            Rules[i].OpeningBracket ? "(" : string.Empty,
                            mConditionalRule ? Convert.ToBoolean(mLoopRuleValue).ToString() : mLoopRuleValue.ToString(),
                            Rules[i].ClosingBracket ? ")" : string.Empty)
                    );
               
                mFirstLoopRule = false;
            }

            // return this one, after replacing decimal separators if required
            return mStringBuilder.Replace(',', '.').ToString();
        }
        /// <summary>
        /// The expression that is constructed according to the respective combinations and values
        /// </summary>
        public string GetExpression()
        {
            return GetExpression(null);
        }
        /// <summary>
        /// Evaluates the result of this configuration data point, as specified by the Rules property, If an array of explicity values is provided, those will be used instead of actual ones
        /// </summary>
        public double Evaluate(string[] ExplicitValues)
        {
            // With an Undefined result type, meaning no rules, neither branch runs and the result
            // stays 0.
            double mResult = 0;
             
            try
            {
                AggregationResultType mResultType = ResultType;
                
                if (mResultType == AggregationResultType.Numeric)
                {
                    // An expression that fails to evaluate falls through to the catch, and the
                    // result becomes NaN.
                    mResult = Tools.EvaluateExpression<double>(GetExpression(ExplicitValues));
                }
                else if (mResultType == AggregationResultType.Boolean)
                {
                    // A boolean result is returned as 1 for true and 0 for false.
                    mResult = Tools.EvaluateExpression<bool>(GetExpression(ExplicitValues))
                        ? 1 : 0;
                }
            }
            catch (Exception ex)
            {
                _LastException = ex;
                mResult = double.NaN;
            }

            return mResult;
        }
        /// <summary>
        /// Evaluates the result of this configuration data point, as specified by the Rules property
        /// </summary>
        public double Evaluate()
        {
            return Evaluate(null);
        }
        /// <summary>
        /// Collection of aggregate references based upon their source, as first index parameter
        /// </summary>
        private static IDictionary<string, List<IAggregateDataPoint>> _AggregateReferenceLookup = new Dictionary<string, List<IAggregateDataPoint>>();
    }
}
