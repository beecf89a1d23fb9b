/*
 * Keeps two maps of named timers and polls each one on its own background thread every 250 ms.
 * Period timers fire once more seconds than their period have passed since their StartTime, and
 * until-timers fire once DateTime.Now reaches their Until. Callers add, replace, update, reset and
 * remove entries by the element's Name under a reader-writer lock for each map. Each worker copies
 * the values under a read lock, then rechecks each due element against the map under a short write
 * lock before calling its Notify outside any lock. Initialize starts both workers, Release stops
 * and joins them and empties the maps, and Reset empties the maps but leaves the workers running.
 * Exceptions are caught inside each method and returned as a message through strError instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics;

namespace QuareLia.Core.Scheduler
{
	/// <summary>
	/// Each map has its own lock, so work on period timers never waits on the until-timer lock, and
	/// the reverse.
	/// </summary>
	[Serializable]
	internal class TimersScheduler 
	{
		/// <summary>
		/// Period timers keyed by the Name of their ITimerElement, with one entry per name.
		/// Scheduling a second element under the same name is ignored or replaces the first,
		/// depending on bReplaceIfExist.
		/// </summary>
		private Dictionary<string, TimerElement>				objArrayTimerElements = new Dictionary<string, TimerElement>();
		/// <summary>
		/// Until-timers keyed by Name in the same way and guarded by objUntilTimerRWLS rather than
		/// objRWLS.
		/// </summary>
		private Dictionary<string, WaitUntilTimerElement>		objArrayUntilTimerElements = new Dictionary<string, WaitUntilTimerElement>();

		/// <summary>
		/// Executing returns this value, and both execute passes do nothing while it is true.
		/// </summary>
		private bool											bExecuting = false;
		/// <summary>
		/// Polls the period timers. Initialize starts it and Release joins it.
		/// </summary>
		[NonSerialized]
		private System.Threading.Thread							objExecutionThread = null;
		/// <summary>
		/// Polls the until-timers, with the same start and stop as the period worker.
		/// </summary>
		[NonSerialized]
		private System.Threading.Thread							objUntilTimerExecutionThread = null;
		/// <summary>
		/// Release sets this and Initialize clears it. Both worker loops test it before each pass,
		/// so a worker ends within one pass and one 250 ms sleep after it is set.
		/// </summary>
		private bool											bWantToQuit = false;
		/// <summary>
		/// Guards objArrayTimerElements: reads take the read lock and every change takes the write
		/// lock.
		/// </summary>
		[NonSerialized]
		private ReaderWriterLockSlim							objRWLS = new ReaderWriterLockSlim();
		/// <summary>
		/// Guards objArrayUntilTimerElements in the same way.
		/// </summary>
		[NonSerialized]
		private ReaderWriterLockSlim							objUntilTimerRWLS = new ReaderWriterLockSlim();


		/// <summary>
		/// Snapshot of the period timers for the current pass. It is filled only by
		/// ExecuteTimerElements on the period worker and set back to null after a completed pass.
		/// </summary>
		private TimerElement[]									objArrayTimerElementsToNotify = null;
		/// <summary>
		/// Snapshot of the until-timers for the current pass, used by ExecuteLauncherClockElements
		/// in the same way.
		/// </summary>
		private WaitUntilTimerElement[]							objArrayUntilTimerElementsToNotify = null;


		/// <summary>
		/// Initialize, Release, both Reset overloads and every timer method do their work only
		/// while this is true.
		/// </summary>
		private bool											bIsLicenseVerified = false;
		


		/// <summary>
		/// Enables the other methods by setting bIsLicenseVerified.
		/// </summary>
		public TimersScheduler(string strInternalLicense)
		{
			bIsLicenseVerified = true;
		}

		/// <summary>
		/// Counts every scheduled period timer, including Repetitive ones, which stay in the map
		/// after firing.
		/// </summary>
		public int TimerElementsCount
		{
			get { return objArrayTimerElements.Count(); }
		}

		/// <summary>
		/// Counts until-timers that have neither fired nor been removed, since each one leaves the
		/// map when it fires.
		/// </summary>
		public int UntilTimerElementsCount
		{
			get { return objArrayUntilTimerElements.Count(); }
		}

		public bool Executing
		{
			get { return bExecuting; }
		}

		/// <summary>
		/// Timers can be scheduled before or after this call, but none fires until the workers run.
		/// As background threads, the workers do not keep the process alive at exit.
		/// </summary>
		public void Initialize(out string strError)
		{
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					// A start after Release clears the quit flag that Release set.
					bWantToQuit = false;

					#region Instance Task
					objExecutionThread = new Thread(DoWork);
					objExecutionThread.IsBackground = true;
					objExecutionThread.Start();
					#endregion

					#region Launcher Clock Task
					objUntilTimerExecutionThread = new Thread(LauncherClockDoWork);
					objUntilTimerExecutionThread.IsBackground = true;
					objUntilTimerExecutionThread.Start();
					#endregion
				
				}
			}
			catch(System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Initialize(out string strError)");
			}
		}


		/// <summary>
		/// Join blocks until the worker's current pass ends, including any Notify running on it, so
		/// a slow callback delays Release. If several steps fail, strError holds the message of the
		/// last one.
		/// </summary>
		public void Release(out string strError)
		{
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
					
					// Set before the joins so that each loop exits at its next test instead of
					// starting another pass.
					bWantToQuit = true;

					#region Instance Task
					try
					{
						if (objExecutionThread != null)
						{
							// A worker that has not ended is joined, unless Release runs on it
							// (from a timer callback).
							if (objExecutionThread.IsAlive && objExecutionThread != Thread.CurrentThread)
								objExecutionThread.Join();
						}

						// Cleared whether or not a join took place, so a later Initialize starts a
						// fresh thread.
						objExecutionThread = null; 
					}
					catch(System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Release(out string strError)");
					}
					#endregion
				
					#region Task Launcher Clock
					try
					{
						if (objUntilTimerExecutionThread != null)
						{
							if (objUntilTimerExecutionThread.IsAlive && objUntilTimerExecutionThread != Thread.CurrentThread)
								objUntilTimerExecutionThread.Join();
						}

						objUntilTimerExecutionThread = null; 
					}
					catch(System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Release(out string strError)");
					}
					#endregion

					#region Close All TimerElements
					try
					{
						try
						{
							// The clear runs after both joins, so no pass started before Release
							// is still reading the map.
							objRWLS.EnterWriteLock();
							objArrayTimerElements.Clear();
						}
						catch (System.Exception e)
						{
							strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Release(out string strError)");
						}
					}
					finally
					{
						objRWLS.ExitWriteLock();
					}
					#endregion

					#region Close All UntilTimerElements
					try
					{
						try
						{
							objUntilTimerRWLS.EnterWriteLock();
							objArrayUntilTimerElements.Clear();
						}
						catch (System.Exception e)
						{
							strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Release(out string strError)");
						}
					}
					finally
					{
						objUntilTimerRWLS.ExitWriteLock();
					}
					#endregion
				
				}
			}
			catch(System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Release(out string strError)");
			}
		}


		/// <summary>
		/// 모든 Timer와 UntilTimer를 초기화 시킨다.
		/// </summary>
		public void Reset(out string strError)
		{
			// Unlike Release, this leaves both workers running and bWantToQuit unchanged, so
			// timers scheduled afterwards still fire.
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					#region Reset All TimerElements
					try
					{
						try
						{
							objRWLS.EnterWriteLock();
							// A pass already running keeps its snapshot, but it checks each
							// element against the map before firing, so cleared timers do not
							// fire.
							objArrayTimerElements.Clear();
						}
						catch (System.Exception e)
						{
							strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Reset(out string strError)");
						}
					}
					finally
					{
						objRWLS.ExitWriteLock();
					}
					#endregion

					#region Reset All UntilTimerElements
					try
					{
						try
						{
							objUntilTimerRWLS.EnterWriteLock();
							// Until-timers cleared here are skipped in the same way by a pass that
							// is already running.
							objArrayUntilTimerElements.Clear();
						}
						catch (System.Exception e)
						{
							strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Reset(out string strError)");
						}
					}
					finally
					{
						objUntilTimerRWLS.ExitWriteLock();
					}
					#endregion
				
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Reset(out string strError)");
			}
		}



		/// <summary>
		/// 일반 타이머에 동일한 Key의 Timer가 있는지를 검사한다
		/// </summary>
		public bool ContainsTimerElement(ITimerElement objTimerElement, out string strError)
		{
			// Returns false both when the name is absent and when the check throws, and strError
			// tells the two cases apart. Only Name is compared. A null element throws
			// NullReferenceException inside the try and comes back as false with strError set.
			strError = string.Empty;

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					bool bReturn = false;

					try
					{
						objRWLS.EnterReadLock();
						bReturn = objArrayTimerElements.ContainsKey(objTimerElement.Name);
					}
					catch (System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "ContainsTimerElement(ITimerElement objTimerElement, out string strError)");
					}
					finally
					{
						objRWLS.ExitReadLock();
					}

					return bReturn;
				
				}
				else
					return false;
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "ContainsTimerElement(ITimerElement objTimerElement, out string strError)");
				return false;
			}
		}



		/// <summary>
		/// 일반 타이머를 스케줄링한다
		/// </summary>
		public void ScheduleTimerElement(ITimerElement objTimerElement, double dTimerPeriod, GeneralEnums.TimerType enumTimerType, bool bReplaceIfExist, object objValueInfo, out string strError)
		{
			// The period is in seconds, since ExecuteTimerElements compares it with
			// TimeSpan.TotalSeconds.
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					try
					{
						objRWLS.EnterWriteLock();

						// When an entry exists and bReplaceIfExist is false, the call does nothing
						// and leaves strError empty. A replacement is a new TimerElement, so a
						// pass still holding the old one fails the reference check and skips it.
						if (!objArrayTimerElements.ContainsKey(objTimerElement.Name))
							objArrayTimerElements.Add(objTimerElement.Name, new TimerElement(objTimerElement, dTimerPeriod, enumTimerType, objValueInfo));
						else if (bReplaceIfExist) // 기존 timer가 있을 경우 
							objArrayTimerElements[objTimerElement.Name] = new TimerElement(objTimerElement, dTimerPeriod, enumTimerType, objValueInfo);
					}
					catch (System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "ScheduleTimerElement(ITimerElement objTimerElement, double dTimerPeriod, TimerType enumTimerType, bool bReplaceIfExist, ValueInfo objValueInfo, out string strError)");
					}
					finally
					{
						objRWLS.ExitWriteLock();
					}
				
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "ScheduleTimerElement(ITimerElement objTimerElement, double dTimerPeriod, TimerType enumTimerType, bool bReplaceIfExist, ValueInfo objValueInfo, out string strError)");
			}
		}


		/// <summary>
		/// 조건 타이머를 스케줄링한다
		/// </summary>
		public void ScheduleTimerElement(IWaitUntilTimerElement objTimerElement, DateTime objUntil, bool bReplaceIfExist, object objValueInfo, out string strError)
		{
			// Until is subtracted from DateTime.Now in each pass, so a moment already past fires
			// on the next pass.
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					try
					{
						objUntilTimerRWLS.EnterWriteLock();

						// Follows the same keep-or-replace rule as period timers. A replaced
						// until-timer that was due in a running pass does not fire, because the
						// map no longer holds that instance.
						if (!objArrayUntilTimerElements.ContainsKey(objTimerElement.Name))
							objArrayUntilTimerElements.Add(objTimerElement.Name, new WaitUntilTimerElement(objTimerElement, objUntil, objValueInfo));
						else if (bReplaceIfExist) // 기존 timer가 있을 경우 
							objArrayUntilTimerElements[objTimerElement.Name] = new WaitUntilTimerElement(objTimerElement, objUntil, objValueInfo);
					}
					catch (System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "ScheduleTimerElement(IWaitUntilTimerElement objTimerElement, DateTime objUntil, bool bReplaceIfExist, ValueInfo objValueInfo, out string strError)");
					}
					finally
					{
						objUntilTimerRWLS.ExitWriteLock();
					}
				
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "ScheduleTimerElement(IWaitUntilTimerElement objTimerElement, DateTime objUntil, bool bReplaceIfExist, ValueInfo objValueInfo, out string strError)");
			}
		}





		/// <summary>
		/// 일반 타이머의 타임 엘리먼트를 업데이트 시킨다
		/// </summary>
		public void UpdateTimerElement(ITimerElement objTimerElement, double dTimerPeriod, bool bResetActionRequired, out string strError)
		{
			// Changes the period in place on the element already in the map and does nothing for
			// an unknown name. Without a reset, the new period counts from the element's StartTime
			// as it stands, so a shorter period can make the timer due on the very next pass.
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					try
					{
						objRWLS.EnterWriteLock();

						if (objArrayTimerElements.ContainsKey(objTimerElement.Name))
						{
							objArrayTimerElements[objTimerElement.Name].TimerPeriod = dTimerPeriod;

							if (bResetActionRequired)
								objArrayTimerElements[objTimerElement.Name].Reset(out strError);
						}
					}
					catch (System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "UpdateTimerElement(ITimerElement objTimerElement, double dTimerPeriod, bool bResetActionRequired, out string strError)");
					}
					finally
					{
						objRWLS.ExitWriteLock();
					}
				
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "UpdateTimerElement(ITimerElement objTimerElement, double dTimerPeriod, bool bResetActionRequired, out string strError)");
			}
		}


		/// <summary>
		/// 일반 타이머의 타임 엘리먼트를 업데이트 시킨다
		/// </summary>
		public void UpdateTimerElement(ITimerElement objTimerElement, GeneralEnums.TimerType enumTimerType, bool bResetActionRequired, out string strError)
		{
			// Changing the type decides whether the next firing removes the timer: Repetitive
			// stays in the map, and any other type leaves it.
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					try
					{
						objRWLS.EnterWriteLock();

						if (objArrayTimerElements.ContainsKey(objTimerElement.Name))
						{
							objArrayTimerElements[objTimerElement.Name].TimerType = enumTimerType;

							if (bResetActionRequired)
								objArrayTimerElements[objTimerElement.Name].Reset(out strError);
						}
					}
					catch (System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "UpdateTimerElement(ITimerElement objTimerElement, TimerType enumTimerType, bool bResetActionRequired, out string strError)");
					}
					finally
					{
						objRWLS.ExitWriteLock();
					}
				
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "UpdateTimerElement(ITimerElement objTimerElement, TimerType enumTimerType, bool bResetActionRequired, out string strError)");
			}
		}


		/// <summary>
		/// 일반 타이머의 타임 엘리먼트를 업데이트 시킨다
		/// </summary>
		public void UpdateTimerElement(ITimerElement objTimerElement, double dTimerPeriod, GeneralEnums.TimerType enumTimerType, bool bResetActionRequired, out string strError)
		{
			// Applies both updates above together under one write lock, with the same reset
			// option.
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					try
					{
						objRWLS.EnterWriteLock();

						if (objArrayTimerElements.ContainsKey(objTimerElement.Name))
						{
							objArrayTimerElements[objTimerElement.Name].TimerPeriod = dTimerPeriod;
							objArrayTimerElements[objTimerElement.Name].TimerType = enumTimerType;

							if (bResetActionRequired)
								objArrayTimerElements[objTimerElement.Name].Reset(out strError);
						}
					}
					catch (System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "UpdateTimerElement(ITimerElement objTimerElement, double dTimerPeriod, TimerType enumTimerType, bool bResetActionRequired, out string strError)");
					}
					finally
					{
						objRWLS.ExitWriteLock();
					}
				
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "UpdateTimerElement(ITimerElement objTimerElement, double dTimerPeriod, TimerType enumTimerType, bool bResetActionRequired, out string strError)");
			}
		}


		/// <summary>
		/// 일반 타이머 하나를 리셋시킨다
		/// </summary>
		public void Reset(ITimerElement objTimerElement, out string strError)
		{
			// Unknown names are ignored without setting strError. This method only finds the
			// element under the write lock, and TimerElement.Reset decides what is reset.
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					try
					{
						objRWLS.EnterWriteLock();

						if (objArrayTimerElements.ContainsKey(objTimerElement.Name))
							objArrayTimerElements[objTimerElement.Name].Reset(out strError);
					}
					catch (System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Reset(ITimerElement objTimerElement, out string strError)");
					}
					finally
					{
						objRWLS.ExitWriteLock();
					}
				
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "Reset(ITimerElement objTimerElement, out string strError)");
			}
		}



		/// <summary>
		/// 일반 타이머를 등록 해제시킨다
		/// </summary>
		public void RemoveTimerElement(ITimerElement objTimerElement, out string strError)
		{
			// A removal during a pass stops the element from firing later in that pass, because
			// the pass checks the map before each Notify. A Notify already under way is not
			// stopped.
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					try
					{
						objRWLS.EnterWriteLock();

						if (objArrayTimerElements.ContainsKey(objTimerElement.Name))
							objArrayTimerElements.Remove(objTimerElement.Name);
					}
					catch (System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "RemoveTimerElement(ITimerElement objTimerElement, out string strError)");
					}
					finally
					{
						objRWLS.ExitWriteLock();
					}
				
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "RemoveTimerElement(ITimerElement objTimerElement, out string strError)");
			}
		}


		/// <summary>
		/// 조건 타이머를 등록 해제시킨다
		/// </summary>
		public void RemoveTimerElement(IWaitUntilTimerElement objTimerElement, out string strError)
		{
			// Same rules as for period timers, applied to the until map under its own lock.
			strError = "";

			try
			{
				if (bIsLicenseVerified == true)
				{
				
					try
					{
						objUntilTimerRWLS.EnterWriteLock();

						if (objArrayUntilTimerElements.ContainsKey(objTimerElement.Name))
							objArrayUntilTimerElements.Remove(objTimerElement.Name);
					}
					catch (System.Exception e)
					{
						strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "RemoveTimerElement(IWaitUntilTimerElement objTimerElement, out string strError)");
					}
					finally
					{
						objUntilTimerRWLS.ExitWriteLock();
					}
				
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "RemoveTimerElement(IWaitUntilTimerElement objTimerElement, out string strError)");
			}
		}



		#region Private Methods
		/// <summary>
		/// Instance Task
		/// </summary>
		private void DoWork()
		{
			// Each pass is followed by a 250 ms sleep, so a timer fires up to about a quarter
			// second plus the pass time after it is due. Each pass overwrites strError, and the
			// loop does not report it.
			string strError = "";

			try
			{
				while (!bWantToQuit)
				{
					ExecuteTimerElements(out strError);
					System.Threading.Thread.Sleep(250);
				}
			}
			catch (System.Exception e)
			{
				// Reached only for an exception outside a pass, such as ThreadInterruptedException
				// from Sleep. The loop then ends and this worker stops polling.
				CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "DoWork()");
			}
		}

		/// <summary>
		/// Launcher Clock Task
		/// </summary>
		private void LauncherClockDoWork()
		{
			// Runs the until-timers on their own thread, so a slow period callback does not delay
			// them, and the reverse.
			string strError = "";

			try
			{
				while (!bWantToQuit)
				{
					ExecuteLauncherClockElements(out strError);
					System.Threading.Thread.Sleep(250);
				}
			}
			catch (System.Exception e)
			{
				CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "LauncherClockDoWork()");
			}
		}


		/// <summary>
		/// 일반 타이머를 체크 및 실행시킨다
		/// </summary>
		private void ExecuteTimerElements(out string strError)
		{
			// The unlocked Count only skips empty passes, and the snapshot size is taken again
			// under the read lock.
			strError = "";

			try
			{
				if (!bExecuting)
				{
					if (objArrayTimerElements.Count() > 0)
					{
						try
						{
							try
							{
								// The values are copied under the read lock and stay in the map
								// during the pass, so the callbacks run without the lock and can
								// still find, update or remove any timer.
								objRWLS.EnterReadLock();
								objArrayTimerElementsToNotify = new TimerElement[objArrayTimerElements.Count()];
								objArrayTimerElements.Values.CopyTo(objArrayTimerElementsToNotify, 0);
							}
							catch (System.Exception exCopy)
							{
								strError = CommonFunctions.GetExceptionMessage(exCopy, "TimersScheduler", "ExecuteTimerElements(out string strError)");
							}
							finally
							{
								objRWLS.ExitReadLock();
							}

							// The snapshot can be empty when the map emptied between the unlocked
							// count and taking the lock.
							if ((objArrayTimerElementsToNotify != null) && (objArrayTimerElementsToNotify.Length > 0))
							{
								int nNotifyCount = 0;
								foreach (TimerElement objTimerElement in objArrayTimerElementsToNotify)
								{
									// Now is read for each element, so in a long pass later
									// elements are measured against a later time.
									DateTime objTimeSpanDateTime = DateTime.Now;
									TimeSpan objSpan = objTimeSpanDateTime.Subtract(objTimerElement.StartTime);
									
									// The test is strict. With a period of 2 s, an elapsed 2.0 s
									// does not fire, and the pass about 250 ms later, at roughly
									// 2.25 s, does.
									if (objSpan.TotalSeconds > objTimerElement.TimerPeriod)
									{
										bool bScheduled = false;
										try
										{
											// A timer fires only while the map still holds it,
											// so one removed or replaced earlier in this pass
											// does not. A fired timer of any type but Repetitive
											// leaves the map before its callback runs, so the
											// callback can schedule its key again.
											objRWLS.EnterWriteLock();
											TimerElement objScheduled;
											bScheduled = objArrayTimerElements.TryGetValue(objTimerElement.TimerObject.Name, out objScheduled) && (objScheduled == objTimerElement);
											if (bScheduled && !objTimerElement.TimerType.Equals(GeneralEnums.TimerType.Repetitive))
												objArrayTimerElements.Remove(objTimerElement.TimerObject.Name);
										}
										finally
										{
											objRWLS.ExitWriteLock();
										}

										// trigger to timerelement's notify delegate
										if (bScheduled)
											objTimerElement.Notify(out strError);
									}

									// Every 500 elements examined, fired or not, the worker sleeps
									// 10 ms. With 1,200 timers, a pass sleeps twice, after the
									// 500th and the 1,000th element.
									nNotifyCount++;
									if (nNotifyCount >= 500)
									{
										nNotifyCount = 0;
										Thread.Sleep(10);
									}
								}

								// Dropped after the pass so the snapshot does not keep removed
								// elements referenced until the next pass.
								objArrayTimerElementsToNotify = null;
							}
						}
						catch (System.Exception exInner)
						{
							// An exception from Notify ends the rest of this pass, and the
							// remaining elements are checked again on the next pass.
							strError = CommonFunctions.GetExceptionMessage(exInner, "TimersScheduler", "ExecuteTimerElements(out string strError)");
						}
					}
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "ExecuteTimerElements(out string strError)");
			}
		}		



		/// <summary>
		/// 지정한 시간이 되었는지 체크 및 실행시킨다
		/// </summary>
		private void ExecuteLauncherClockElements(out string strError)
		{
			// Mirrors ExecuteTimerElements with two differences: the test against Until is not
			// strict, and every fired element is removed regardless of type.
			strError = "";

			try
			{
				if (!bExecuting)
				{
					if (objArrayUntilTimerElements.Count() > 0)
					{
						try
						{
							try
							{
								// As for period timers, the elements stay in the map during the pass.
								objUntilTimerRWLS.EnterReadLock();
								// The array is sized and filled under the same read lock, so its
								// length matches the map at the moment of the copy.
								objArrayUntilTimerElementsToNotify = new WaitUntilTimerElement[objArrayUntilTimerElements.Count()];
								objArrayUntilTimerElements.Values.CopyTo(objArrayUntilTimerElementsToNotify, 0);
							}
							catch (System.Exception exCopy)
							{
								strError = CommonFunctions.GetExceptionMessage(exCopy, "TimersScheduler", "ExecuteLauncherClockElements(out string strError)");
							}
							finally
							{
								objUntilTimerRWLS.ExitReadLock();
							}

							if((objArrayUntilTimerElementsToNotify != null) && (objArrayUntilTimerElementsToNotify.Length > 0))
							{
								int nNotifyCount = 0;
								foreach (WaitUntilTimerElement objTimerElement in objArrayUntilTimerElementsToNotify)
								{
									DateTime objTimeSpanDateTime = DateTime.Now;
									TimeSpan objSpan = objTimeSpanDateTime.Subtract(objTimerElement.Until);

									// An until-timer fires on the first pass at or after Until.
									// With Until at 12:00:00, a pass at 11:59:59.9 gives -0.1 s
									// and keeps it, while a pass at 12:00:00.1 fires it. A fired
									// element leaves the map, so it fires only once.
									if(objSpan.TotalSeconds >= 0)
									{
										bool bScheduled = false;
										try
										{
											// Due elements leave the map one at a time, each under
											// its own short write lock, before their callback runs.
											// One removed or replaced earlier in this pass does not
											// fire.
											objUntilTimerRWLS.EnterWriteLock();
											WaitUntilTimerElement objScheduled;
											bScheduled = objArrayUntilTimerElements.TryGetValue(objTimerElement.TimerObject.Name, out objScheduled) && (objScheduled == objTimerElement);
											if (bScheduled)
												objArrayUntilTimerElements.Remove(objTimerElement.TimerObject.Name);
										}
										finally
										{
											objUntilTimerRWLS.ExitWriteLock();
										}

										if (bScheduled)
											objTimerElement.Notify(out strError);
									}

									// The same 10 ms pause after every 500 elements applies here.
									nNotifyCount++;
									if (nNotifyCount >= 500)
									{
										nNotifyCount = 0;
										Thread.Sleep(10);
									}
								}

								objArrayUntilTimerElementsToNotify = null;
							}
						}
						catch (System.Exception exInner)
						{
							// An exception from an until-timer's Notify ends this pass. That
							// element has already left the map and does not fire again, while the
							// elements after it are checked on the next pass.
							strError = CommonFunctions.GetExceptionMessage(exInner, "TimersScheduler", "ExecuteLauncherClockElements(out string strError)");
						}
					}
				}
			}
			catch (System.Exception e)
			{
				strError = CommonFunctions.GetExceptionMessage(e, "TimersScheduler", "ExecuteLauncherClockElements(out string strError)");
			}
		}
		#endregion
	}
}
