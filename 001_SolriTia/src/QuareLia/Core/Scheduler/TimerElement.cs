namespace QuareLia.Core.Scheduler
{
    using System;

    /// <summary>
    /// Pairs a period timer with its period, its type and the moment its period started; firing
    /// starts the next period.
    /// </summary>
    internal class TimerElement
    {
        private ITimerElement objTimerObject = null;
        private Object objValue = null;

        public TimerElement(ITimerElement objTimerObject, double dTimerPeriod, GeneralEnums.TimerType enumTimerType, Object objValueInfo)
        {
            this.objTimerObject = objTimerObject;
            TimerPeriod = dTimerPeriod;
            TimerType = enumTimerType;
            objValue = objValueInfo;
            StartTime = DateTime.Now;
        }
        public ITimerElement TimerObject { get => objTimerObject; }
        public DateTime StartTime { get; private set; }
        /// <summary>
        /// The period in seconds.
        /// </summary>
        public double TimerPeriod { get; set; }
        public GeneralEnums.TimerType TimerType { get; set; }

        public void Reset(out string strError)
        {
            strError = "";
            StartTime = DateTime.Now;
        }

        public void Notify(out string strError)
        {
            strError = "";
            StartTime = DateTime.Now;
            try
            {
                objTimerObject.Notify(objValue);
            }
            catch (System.Exception e)
            {
                strError = CommonFunctions.GetExceptionMessage(e, "TimerElement", "Notify(out string strError)");
            }
        }
    }
}
