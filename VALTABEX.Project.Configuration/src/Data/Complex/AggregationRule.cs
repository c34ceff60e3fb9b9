using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Configuration.Data.Complex;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Project.Configuration.Data.Complex
{
    [Serializable()]
    public class AggregationRule : ConfigurationBase, IAggregationRule
    {
        public AggregationRule()
        { }

        internal AggregationRule(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
                // If any field is missing, the ones after it keep their defaults and only a
                // warning is logged.
                _ClosingBracket = (bool)FieldData.GetValue("_ClosingBracket", typeof(bool));
                _DataPointID = (string)FieldData.GetValue("_DataPointID", typeof(string));
                _Factor = (double)FieldData.GetValue("_Factor", typeof(double));
                _Offset = (double)FieldData.GetValue("_Offset", typeof(double));
                _OffsetOperation = (OffsetOperation)FieldData.GetValue("_OffsetOperation", typeof(OffsetOperation));
                _OpeningBracket = (bool)FieldData.GetValue("_OpeningBracket", typeof(bool));
                _RuleCombination = (AggregationOperation)FieldData.GetValue("_RuleCombination", typeof(AggregationOperation));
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
            FieldData.AddValue("_ClosingBracket", _ClosingBracket);
            FieldData.AddValue("_DataPointID", _DataPointID);
            FieldData.AddValue("_Factor", _Factor);
            FieldData.AddValue("_Offset", _Offset);
            FieldData.AddValue("_OffsetOperation", _OffsetOperation);
            FieldData.AddValue("_OpeningBracket", _OpeningBracket);
            FieldData.AddValue("_RuleCombination", _RuleCombination);
        }

        /// <summary>
        /// Accesses or assigns whether the evaluation has to use an closing bracket after having queued this one up
        /// </summary>
        public bool ClosingBracket
        {
            get
            {
                return _ClosingBracket;
            }
            set
            {
                _ClosingBracket = value;
                _RecordItemChange("ClosingBracket", value);
            }
        }
        /// <summary>
        /// Accesses or assigns the Data Point ID that has to be checked
        /// </summary>
        public string DataPointID
        {
            get
            {
                return _DataPointID;
            }
            set
            {
                // Changing the ID drops the cached live reference so that the next read resolves
                // the new ID.
                _RuleDataPointReference = null;
                _DataPointID = value;
                _RecordItemChange("DataPointID", value);
            }
        }
        /// <summary>
        /// Accesses or assigns the factor that has to applied during the evaluation of the Data Point ID
        /// </summary>
        public double Factor
        {
            get
            {
                return _Factor;
            }
            set
            {
                _Factor = value;
                _RecordItemChange("Factor", value);
            }
        }
        /// <summary>
        /// Accesses or assigns the offset that has to be applied during the evaluation of the Data Point ID
        /// </summary>
        public double Offset
        {
            get
            {
                return _Offset;
            }
            set
            {
                _Offset = value;
                _RecordItemChange("Offset", value);
            }
        }
        /// <summary>
        /// Accesses or assigns the operation that applies the offset to the factored value
        /// </summary>
        public OffsetOperation OffsetOperation
        {
            get
            {
                return _OffsetOperation;
            }
            set
            {
                _OffsetOperation = value;
                _RecordItemChange("OffsetOperation", value);
            }
        }
        /// <summary>
        /// Accesses or assigns a value indicating whether the evaluation has to use an opening bracket before queueing up this rule
        /// </summary>
        public bool OpeningBracket
        {
            get
            {
                return _OpeningBracket;
            }
            set
            {
                _OpeningBracket = value;
                _RecordItemChange("OpeningBracket", value);
            }
        }
        /// <summary>
        /// Accesses or assigns the aggregation combination operation that is inserted after all values (in brackets) have been evaluated
        /// </summary>
        public AggregationOperation RuleCombination
        {
            get
            {
                return _RuleCombination;
            }
            set
            {
                _RuleCombination = value;
                _RecordItemChange("RuleCombination", value);
            }
        }
        /// <summary>
        /// Reference to a matching live value
        /// </summary>
        public ILiveDataPoint RuleDataPointReference
        {
            get
            {
                try
                {
                    if (_RuleDataPointReference == null)
                    {
                        // If LiveDataPointsCollection is not assigned yet, the exception is stored
                        // and the reference stays null. The lookup is retried on every later read
                        // until it succeeds.
                        _RuleDataPointReference =
                            AggregateDataPoint.LiveDataPointsCollection.GetDataPoint(DataPointID);
                    }
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }

                return _RuleDataPointReference;
            }
        }
        /// <summary>
        /// Generates an evaluation term based upon a single value
        /// </summary>
        public string GetExpression(string ExplicitValue)
        {
            // An explicit value takes priority over the live one. If there is no live point, the
            // term contains "?", which fails to evaluate, and Evaluate then returns NaN.
            var mValue = ExplicitValue ?? (RuleDataPointReference == null ? "?" : RuleDataPointReference.ValueString);
            // The term is factor times value, followed by the offset operation and the offset.
            // With a factor of 2, a value of 3,5 and an offset of 1, the value is written with a
            // dot as 3.5, and the factor and offset are formatted with Config.DecimalDotNumber.
            return string.Format(Config.DecimalDotNumber, "{0}*{1}{2}{3}",
                Factor, mValue.Replace(',', '.'), OffsetOperation.GetStringLiteral(), Offset);
        }
        /// <summary>
        /// Generates an evaluation term based upon a single value
        /// </summary>
        public string GetExpression()
        {
            return GetExpression(null);
        }
        /// <summary>
        /// Evaluates this rule
        /// </summary>
        public double Evaluate(string ExplicitValue)
        {
            double mResult = 0;

            try
            {
                // An exception thrown while evaluating is stored, and NaN is returned instead of
                // the exception reaching the caller.
                mResult = Tools.EvaluateExpression<double>(GetExpression(ExplicitValue));
            }
            catch (Exception ex)
            {
                _LastException = ex;
                mResult = double.NaN;
            }

            return mResult;
        }
        /// <summary>
        /// Evaluates this rule
        /// </summary>
        public double Evaluate()
        {
            return Evaluate(null);
        }
        /// <summary>
        /// The evaluation has to use an closing bracket after having queued this one up
        /// </summary>
        private bool _ClosingBracket;
        /// <summary>
        /// The factor that has to applied during the evaluation of the Data Point ID
        /// </summary>
        private double _Factor = 1;
        /// <summary>
        /// The Data Point ID that has to be checked
        /// </summary>
        private string _DataPointID = string.Empty;
        /// <summary>
        /// The offset that has to be applied during the evaluation of the Data Point ID
        /// </summary>
        private double _Offset;
        /// <summary>
        /// The operation that applies the offset to the factored value
        /// </summary>
        private OffsetOperation _OffsetOperation;
        /// <summary>
        /// The evaluation has to use an opening bracket before queueing up this rule
        /// </summary>
        private bool _OpeningBracket;
        /// <summary>
        /// The aggregation combination operation that is inserted after all values (in brackets) have been evaluated
        /// </summary>
        private AggregationOperation _RuleCombination;
        /// <summary>
        /// Reference to a matching live value
        /// </summary>
        [NonSerialized]
        internal ILiveDataPoint _RuleDataPointReference;
    }
}
