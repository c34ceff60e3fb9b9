using VALTABEX.Interface.Internal.DataHandling;
using System;

namespace VALTABEX.Interface.Project.Events.Alarm
{
    /// <summary>
    /// An alarm has both a true/false Condition and a lifecycle State. This contract keeps them as
    /// separate properties, so setting one does not change the other. States such as
    /// astConditionGone and astUnsuppressedAndConditionGone also describe the condition, so keep
    /// both in line when either one is written. TriggerTime and AlertingTime are two distinct
    /// timestamps. Priority is a plain int with no range set here. This type serves both the live
    /// collection and the history.
    /// </summary>
    public interface IDataAlarm : IEventBase, IDataStringHandlerSingle
    {
        /// <summary>
        /// Gets or sets the value of the alarm condition, true or false.
        /// </summary>
        /// <value>
        /// The alarm condition value, true or false.
        /// </value>
        bool Condition { get; set; }
        /// <summary>
        /// Gets or sets the state of the alarm.
        /// </summary>
        /// <value>
        /// The state of the alarm.
        /// </value>
        AlarmStateType State { get; set; }
        /// <summary>
        /// Gets or sets the alarm description.
        /// </summary>
        /// <value>
        /// The alarm description.
        /// </value>
        string Description { get; set; }
        /// <summary>
        /// Gets or sets the alarm reference.
        /// </summary>
        /// <value>
        /// The alarm reference.
        /// </value>
        string Reference { get; set; }
        /// <summary>
        /// Gets or sets the alarm priority.
        /// </summary>
        /// <value>
        /// The alarm priority.
        /// </value>
        int Priority { get; set; }
        /// <summary>
        /// Gets or sets the source identifier of the alarm.
        /// </summary>
        /// <value>
        /// The source identifier of the alarm.
        /// </value>
        string SourceID { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the alarm originated from VALTABEX or an extrernal service.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the alarm originated from an external service; otherwise, <c>false</c>.
        /// </value>
        bool External { get; set; }
        /// <summary>
        /// Gets or sets the alarm trigger time.
        /// </summary>
        /// <value>
        /// The alarm trigger time.
        /// </value>
        DateTime TriggerTime { get; set; }
        /// <summary>
        /// Gets or sets the alarm alerting time.
        /// </summary>
        /// <value>
        /// The alarm alerting time.
        /// </value>
        DateTime AlertingTime { get; set; }
        /// <summary>
        /// Gets or sets the acknowledging user identifier.
        /// </summary>
        /// <value>
        /// The acknowledging user identifier.
        /// </value>
        string UserID { get; set; }
        /// <summary>
        /// Gets or sets the user comment .
        /// </summary>
        /// <value>
        /// The user comment.
        /// </value>
        string UserComment { get; set; }
        /// <summary>
        /// Gets or sets the time of the last modification of the alarm.
        /// </summary>
        /// <value>
        /// The modification time.
        /// </value>
        DateTime ModificationTime { get; set; }
        /// <summary>
        /// Gets or sets the modification value.
        /// </summary>
        /// <value>
        /// The modification value.
        /// </value>
        string ModificationValue { get; set; }
        /// <summary>
        /// Gets or sets the alarm visual indicator expression.
        /// </summary>
        /// <value>
        /// The alarm visual indicator expression.
        /// </value>
        string AlarmVI { get; set; }
        /// <summary>
        /// Gets or sets the alarm presentation group.
        /// </summary>
        /// <value>
        /// The alarm presentation group.
        /// </value>
        string Group { get; set; }
        /// <summary>
        /// Gets or sets the alarm instructions.
        /// </summary>
        /// <value>
        /// The alarm instructions.
        /// </value>
        string Instructions { get; set; }
        /// <summary>
        /// Gets or sets the AEM metrics.
        /// </summary>
        /// <value>
        /// The AEM metrics.
        /// </value>
        string AEMmetrics { get; set; }
    }
}
