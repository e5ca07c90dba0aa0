/*
 * EventArgs types for the managers' events: StatusEventData reports a step's progress and any
 * user-facing error, CompletionEventData a step's final status. Both are filled in their
 * constructors, and only CompletionEventData.Status can change afterwards.
 */
using System;

namespace IXVEVO.CommonTypes.CSI
{
    /// <summary>
    /// Progress of a step, published through the StatusEvent of the managers.
    /// </summary>
    public class StatusEventData : EventArgs
    {
        /// <summary>
        /// All nine values are positional and stored as given, including null strings.
        /// </summary>
        public StatusEventData(StatusEventType eventType, string text, ReturnStatusType currentStatus, bool isUserError,
                               string errorTitle, string errorText, int stepNumber, int progressValue, int progressMaximum)
        {
            EventType = eventType;
            Text = text;
            CurrentStatus = currentStatus;
            IsUserError = isUserError;
            ErrorTitle = errorTitle;
            ErrorText = errorText;
            StepNumber = stepNumber;
            ProgressValue = progressValue;
            ProgressMaximum = progressMaximum;
        }

        public StatusEventType EventType { get; private set; }
        public string Text { get; private set; }
        /// <summary>
        /// The ReturnStatusType aliases share values, so a CurrentStatus of OK compares equal to
        /// ReturnPass, and NotOK to ReturnFailure.
        /// </summary>
        public ReturnStatusType CurrentStatus { get; private set; }
        public bool IsUserError { get; private set; }
        public string ErrorTitle { get; private set; }
        public string ErrorText { get; private set; }
        public int StepNumber { get; private set; }
        public int ProgressValue { get; private set; }
        public int ProgressMaximum { get; private set; }
    }

    /// <summary>
    /// Completion of a step, published through the ...Complete events.
    /// </summary>
    public class CompletionEventData : EventArgs
    {
        public CompletionEventData(StatusEventType eventType, ReturnStatusType status)
        {
            EventType = eventType;
            Status = status;
        }

        public StatusEventType EventType { get; private set; }
        /// <summary>
        /// This setter is public, unlike the others, so a handler can overwrite the status that
        /// later handlers of the same event invocation read, since they all receive this one
        /// instance.
        /// </summary>
        public ReturnStatusType Status { get; set; }
    }
}
