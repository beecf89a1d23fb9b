/*
 * Keeps a timer target, a due time and a value, and passes the value to the target's Notify on
 * request, turning any exception into an error string instead of throwing it. Until can be changed
 * after construction.
 */
namespace QuareLia.Core.Scheduler
{
    using System;

    internal class WaitUntilTimerElement
    {
        private IWaitUntilTimerElement objTimerObject = null;
        private DateTime objUntil = DateTime.MinValue;
        private Object objValue = null;

        public WaitUntilTimerElement(IWaitUntilTimerElement objTimerObject, DateTime objUntil, Object objValueInfo)
        {
            this.objTimerObject = objTimerObject;
            this.objUntil = objUntil;
            objValue = objValueInfo;

        }
        public IWaitUntilTimerElement TimerObject { get => objTimerObject; }
        public DateTime Until { get => objUntil; set => objUntil = value; }

        /// <summary>
        /// strError is empty on success and holds the text from CommonFunctions.GetExceptionMessage
        /// on failure, so callers check it rather than catch.
        /// </summary>
        public void Notify(out string strError)
        {
            strError = "";
            try
            {
                objTimerObject.Notify(objValue);
            }
            catch (System.Exception e)
            {
                strError = CommonFunctions.GetExceptionMessage(e, "WaitUntilTimerElement", "Notify(out string strError)");
            }
        }

    }
}
