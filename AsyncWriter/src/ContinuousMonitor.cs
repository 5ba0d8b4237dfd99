/*
 * Buffers insert, update and delete items coming from caller threads in three double buffers, and
 * drains them to an ISession on a background thread. Initialize connects the session, installs the
 * general info and inserts the initial devices and signals. Only then does it start the worker
 * thread and a periodic timer whose ticks set an AutoResetEvent. Write, Update and Delete only add
 * to the write side of a buffer. Each Process pass sends the read side to the session by item type
 * and puts failed items back on the read side for the next pass. Close stops the loop, wakes the
 * worker once more, joins it, then processes the leftovers and closes the session.
 */
using Recording.Models;
using Utils.Core.IO.Monitoring;
using Signal = Callbacks.SignalContext;
using Device = Callbacks.IDevice;
using System;
using System.Threading;
using System.Collections.Generic;
using Utils.Core.GUI.Trending.Utils.Buffer;
using System.Diagnostics;
using System.Linq;

namespace Utils.GUI.Trending.AsyncWriter
{
	/// <summary>
	/// Управление доступом к линии записи и управление порциями записи
	/// </summary>
	public class ContinuousMonitor
	{
		#region Ошибки 

		/// <summary>
		/// Timeout is raised once Process has kept failing for longer than the sync timeout.
		/// Connection_TemporaryLost is raised on every failed pass. WritingFailed is raised when a
		/// read side still holds items after a pass.
		/// </summary>
		public enum ContinuousMonitorError
		{
			/// <summary>
			/// Неудалось записать все команды 
			/// </summary>
			Timeout,
			/// <summary>
			/// Линия записи не доступна
			/// </summary>
			Connection_TemporaryLost,
			/// <summary>
			/// Ошибка записи
			/// </summary>
			WritingFailed
		}

		/// <summary>
		/// Handlers run synchronously on the thread that runs Process: the worker thread, or the
		/// caller of Close for the final pass.
		/// </summary>
		public delegate void ErrorOccured(ContinuousMonitorError error);

		#endregion

		#region Поля 

		//поток записи 
		private Thread processThread;
		//таймер для запуска записи 
		private System.Threading.Timer syncTimer = null;
		//Событие отработки ошибок 
		private event ErrorOccured OnErrorOccured;
		//частота опроса объекта записи 
		private long mSyncTimeout = 0;
		//ведение логов
		private ILogger logger;
		//объект, ведущий запись 
		private ISession mSession = null;
		/// <summary>
		/// Keeps processActions looping; it is cleared by Close and by the write timeout.
		/// </summary>
		bool isContinuousMonitoring = true;
		

		//линия данных для записи историй 
		private TDoubleBuffer<BufferItem> insertLine = new TDoubleBuffer<BufferItem>();
		//линия данных для обновления 
		private TDoubleBuffer<UpdateItem> updateLine = new TDoubleBuffer<UpdateItem>();
		//линия данных для удаления 
		private TDoubleBuffer<DeleteItem> deleteLine = new TDoubleBuffer<DeleteItem>();
		//служебные объекты для организации синхронизации потоков 
		private AutoResetEvent are = new AutoResetEvent(false);
		//объект отсчета таймаута обработки информации 
		System.Diagnostics.Stopwatch processTimeout = new Stopwatch();

		#endregion

		#region Конструктор 

		/// <summary>
		/// Only stores the logger; no thread or timer exists until Initialize succeeds, so items
		/// written before that just wait in the buffers.
		/// </summary>
		public ContinuousMonitor(ILogger logger)
		{
			this.logger = logger;
		}

		#endregion

		#region Открытые методы 

		/// <summary>
		/// Инициализация соединения
		/// </summary>
		public bool Initialize(ISession session, GeneralInfo general, IList<Device> devices, IList<Signal> signals, int writeCycle, long timeout, ErrorOccured handler)
		{
			// The handler is attached before any check, so it stays subscribed even when
			// Initialize returns false, and a repeated call adds it again.
			if (handler != null)
				OnErrorOccured += handler;

			mSession = session;
			// Compared in milliseconds against processTimeout.ElapsedMilliseconds in
			// processActions.
			mSyncTimeout = timeout;

			// объект сохранения не установлен 
			if (this.mSession == null)
			{
				// On any early return no worker or timer is created, so Close finds processThread
				// null and only logs.
				logger.Error(string.Format(res.CMON__SESSION_IS_NULL));
				return false;
			}

			// соединение не установлено 
			if (!this.mSession.IsInstalled)
			{
				//попытка установить соединение 
				if (!this.mSession.Connect())
				{
					logger.Error(string.Format(res.CMON__CAN_NOT_CONNECT_TO, this.mSession.ConnectionString));
					return false;
				}
			}

			// установка метаинформации
			if (!this.mSession.Install(general))
			{
				logger.Error(res.CMON__SEMANTIC_NOT_INSTALLED);
				return false;
			}

			// запись устройств 
			for (int i = 0; i < devices.Count; i++)
			{
				// Devices are inserted one at a time; the first failure aborts Initialize and
				// leaves the earlier ones in the session.
				var toAdd = devices[i];
				if (!this.mSession.Insert(toAdd))
				{
					logger.Error(res.CMON__DEVICE_NOT_INSERTED);
					return false;
				}
			}

			// запись сигналов 
			for (int i = 0; i < signals.Count;  i++)
			{
				if (!this.mSession.Insert(signals[i]))
				{
					logger.Error(res.CMON__SIGNAL_NOT_INSERTED + signals[i].Name);
					return false;
				}
			}

			//создание потока сохранения 
			this.processThread = new Thread(processActions);
			this.processThread.Name = res.CMON__THREAD_NAME;
			// The worker blocks in WaitOne until the timer's first tick, which comes immediately
			// because the due time is 0, then every writeCycle ms.
			this.processThread.Start();
			//создание таймера отсчета времени записи синхронизации 
			syncTimer = new Timer(syncTimer_Tick, null, 0, writeCycle);

			return true;
		}

		/// <summary>
		/// Запись в выделенную линию 
		/// </summary>
		public bool Write(Signal signal, double x, double y)
		{
			if (signal != null)
			{
				// Scaled by 1000 and rounded to the nearest integer, e.g. x = 12.3456 gives t =
				// 12346.
				var t = Convert.ToInt64(x * 1000.0);
				// Queued as a SamplePoint, so Process sends it with the history batch.
				SamplePoint obj = new SignalSample(t, y, signal);
				return this.Write(obj as BufferItem);
			}
			return false;
		}

		/// <summary>
		/// Запись в выделенную линию 
		/// </summary>
		public bool Write(BufferItem toWrite)
		{
			// Nothing reaches the session here; the item waits until the worker's next pass, and
			// the result is whatever the write side's Add reports.
			return insertLine.ActiveWriteBuffer.Add(toWrite);
		}

		/// <summary>
		/// Обновление 
		/// </summary>
		public bool Update(UpdateItem toUpdate)
		{
			return updateLine.ActiveWriteBuffer.Add(toUpdate);
		}

		/// <summary>
		/// Удаление 
		/// </summary>
		public bool Delete(DeleteItem toDelete)
		{
			return deleteLine.ActiveWriteBuffer.Add(toDelete);
		}

		/// <summary>
		/// Закрытие потока записи и соединения 
		/// </summary>
		public void Close()
		{
			logger.Debug(res.CMON__PROCESS_THREAD_CLOSE_STARTED);
			// Disposing the timer first stops further ticks from waking the worker.
			if (syncTimer != null)
				syncTimer.Dispose();

			isContinuousMonitoring = false;

			// Sets the event directly so a worker blocked in WaitOne runs one more pass, then sees
			// the cleared flag and leaves its loop.
			syncTimer_Tick(null);

			if (this.processThread != null)
			{
				// The timeout is in milliseconds, so 10,000,000 ms is about 2.8 hours. If the
				// worker exits in time, the remaining items are processed on this thread after the
				// worker is gone, so the two never run Process together.
				if (!this.processThread.Join(10000000))
				{
					logger.Debug(res.CMON__PROCESS_THREAD_CLOSE_FAIL);
					// The worker's catch block logs the abort, and the session is dropped without
					// Close.
					this.processThread.Abort();
					//закрытие объекта записи в памяти 
					mSession = null;
					GC.Collect();
				}
				else
				{
					//обработка хвостов 
					Process();

					//закрытие объекта записи 
					mSession.Close();

					mSession = null;
					GC.Collect();
				}
			}
			logger.Debug(res.CMON__PROCESS_THREAD_CLOSE_FINISHED);
		}
		
		#endregion

		#region Таймер синхронизации 

		/// <summary>
		/// Runs on a thread-pool thread. Several ticks during one long pass collapse into a single
		/// wakeup, because the event stays set only once.
		/// </summary>
		private void syncTimer_Tick(object state)
		{
			//переводим события в состояние принятия сообщения
			bool readyToSend = are.Set();
		}

		private void processActions()
		{
			try
			{
				while (isContinuousMonitoring)
				{
					//переводим события в состояние ожидания события 
					bool notIgnored = are.WaitOne();

					// Process returns false only when the session is null or not installed. The
					// first failed pass starts the stopwatch, and a successful pass stops and
					// resets it. With a 5000 ms timeout and a 1000 ms cycle, the pass at about
					// 6000 ms is the first to exceed it.
					if (!Process())
					{
						if (!processTimeout.IsRunning)
							processTimeout.Start();
						else
						{
							//таймаут записи 
							if (processTimeout.ElapsedMilliseconds > this.mSyncTimeout)
							{
								logger.Error(res.CMON__TIMEOUT);
								// After a timeout the loop ends after this pass, and
								// Connection_TemporaryLost is still raised right after Timeout.
								isContinuousMonitoring = false;
								if (syncTimer != null)
									syncTimer.Dispose();
								ExecErrorOccured(ContinuousMonitorError.Timeout);
							}
						}
						logger.Warning(res.CMON__TEMPORARY_LOST);
						ExecErrorOccured(ContinuousMonitorError.Connection_TemporaryLost);
					}
				}
			}
			catch (ThreadAbortException ex)
			{
				// Only the abort issued by Close is caught here.
				logger.Debug(res.CMON__THREAD_ABORT + ex.Message);
			}
		}
		#endregion

		#region Обработка очереди 

		/// <summary>
		/// Returns true whenever the session is installed, even if items failed. Failed items are
		/// reported through WritingFailed instead, so they do not start the timeout stopwatch.
		/// </summary>
		private bool Process()
		{
			if (this.mSession != null)
			{
				if (this.mSession.IsInstalled)
				{
					if (processTimeout.IsRunning)
					{
						processTimeout.Stop();
						processTimeout.Reset();
					}

					//обновляем, есть инфа
					if (this.insertLine.ActiveReadBuffer.Count == 0)
					{
						logger.Debug(res.CMON__QUEUE_HISTORY_UPDATED);
						// Update is called only once the read side is empty. Items put back after
						// a failure are therefore retried before anything newer from the write
						// side.
						this.insertLine.Update();
					}

					//*********************Вставка устройств, сигналов и историй***********************//
					
					IList<Device> devices = new List<Device>();
					IList<SamplePoint> historyItems = new List<SamplePoint>();
					IList<Signal> signals = new List<Signal>();
					IList<DataItem> tableRequests  = new List<DataItem>();

					while (this.insertLine.ActiveReadBuffer.Count != 0)
					{
						var next = this.insertLine.ActiveReadBuffer.Next();

						// This test stands outside the else-if chain below, so an item that is
						// also one of the later types is added to both lists.
						if (next is Device)
							devices.Add(next as Device);

						if (next is SamplePoint)
							historyItems.Add(next as SamplePoint);
						else if (next is Signal)
							signals.Add(next as Signal);
						else if (next is DataItem)
							tableRequests.Add(next as DataItem);
					}

					//записываем набор устройств
					if (devices.Count > 0)
					{
						logger.Debug(res.CMON__QUEUE_OBJECT_TO_DATABASE + devices.Count + res.CMON__QUEUE_DEVICE_TO_DATABASE);
						// Devices are sent individually and only the failing ones are put back.
						// The batches below put back the whole list when the call fails.
						foreach (Device item in devices)
						{
							if (!this.mSession.Insert(item))
							{
								//вернуть объекты в очередь
								logger.Debug("Не удалось вставить объекты в базу данных. Вернуленны в очередь");
								//вернутть ошибочные записи 
								List<BufferItem> queueErrorItems = new List<BufferItem>();
								queueErrorItems.Add(item);
								// Put-back items land on the insert read side after it was
								// drained. This makes the check before the update stage fail, so
								// updates and deletes are skipped for this pass.
								ReturnErrorHistory(queueErrorItems);
							}
						}
					}

					//записываем набор сигналов  
					if (signals.Count > 0)
					{
						logger.Debug(res.CMON__QUEUE_OBJECT_TO_DATABASE + signals.Count + res.CMON__QUEUE_SIGNAL_TO_DATABASE);

						//ошибка записи 
						if (!this.mSession.Insert(signals))
						{
							//вернуть объекты в очередь
							logger.Debug("Не удалось вставить объекты в базу данных. Вернуленны в очередь");
							//вернутть ошибочные записи 
							ReturnErrorHistory(signals.Cast<BufferItem>().ToList());
						}
					}

					//записываем набор историй
					if (historyItems.Count > 0)
					{
						logger.Debug(res.CMON__QUEUE_OBJECT_TO_DATABASE + historyItems.Count + res.CMON__QUEUE_HISTORY_TO_DATABASE);

						//ошибка записи 
						if (!this.mSession.Insert(historyItems))
						{
							//вернуть объекты в очередь
							logger.Debug("Не удалось вставить объекты в базу данных. Вернуленны в очередь");
							//вернутть ошибочные записи 
							ReturnErrorHistory(historyItems.Cast<BufferItem>().ToList());
						}
					}

					if (tableRequests.Count > 0)
					{
						logger.Debug(res.CMON__QUEUE_OBJECT_TO_DATABASE + tableRequests.Count + res.CMON__QUEUE_TABLEREQUEST_TO_DATABASE);

						//ошибка записи 
						if (!this.mSession.Insert(tableRequests))
						{
							//вернуть объекты в очередь
							logger.Debug("Не все запросы были выполнены");
							//вернутть ошибочные записи 
							ReturnErrorHistory(tableRequests.Cast<BufferItem>().ToList());
						}
					}
					//******************Обновления*****************//
					if (this.insertLine.ActiveReadBuffer.Count == 0)
					{
						// Updates and deletes run only after every queued insert has gone through.
						if (updateLine.ActiveReadBuffer.Count == 0)
						{
							logger.Debug(res.CMON__QUEUE_UPDATE_UPDATED);
							this.updateLine.Update();
						}

						IList<GeneralInfo> updateGeneralInfos = new List<GeneralInfo>();
						IList<Signal> updateSignals = new List<Signal>();
						IList<Device> deleteDevices = new List<Device>();

						//Выполняем обновления
						while (updateLine.ActiveReadBuffer.Count != 0)
						{
							var next = updateLine.ActiveReadBuffer.Next();

							// A Device in the update line is deleted from the session rather than
							// updated.
							if (next is GeneralInfo)
								updateGeneralInfos.Add(next as GeneralInfo);
							else if (next is Signal)
								updateSignals.Add(next as Signal);
							else if (next is Device)
								deleteDevices.Add(next as Device);
						}

						//обновляем общую информацию 
						for (int i = 0; i < updateGeneralInfos.Count; i++)
						{
							logger.Debug(res.CMON__QUEUE_OBJECT_UPDATED + updateGeneralInfos.Count + res.CMON__QUEUE_DEVICE_UPDATED);

							//не удалось обновить она возвращается в очередь обновлений 
							if (!this.mSession.Update(updateGeneralInfos[i]))
							{
								logger.Error(res.CMON__QUEUE_DEVICE_UPDATED_FAIL);
							}
							else
							{
								// Succeeded items are removed and the index is stepped back. For
								// [A, B] with A succeeding, i returns to 0 and points at B, so
								// only failures remain for the put-back below.
								updateGeneralInfos.RemoveAt(i);
								i--;
							}
						}

						//Возвращается информация, которая не обновилась
						if (updateGeneralInfos.Count > 0)
						{
							ReturnErrorUpdates(updateGeneralInfos.Cast<UpdateItem>().ToList());
						}

						//обновляем сигналы
						if (updateSignals.Count > 0)
						{
							logger.Debug(res.CMON__QUEUE_OBJECT_UPDATED + updateSignals.Count + res.CMON__QUEUE_SIGNAL_UPDATED);

							//возвращаем объекты из неудачного апдейта 
							if (!this.mSession.Update(updateSignals))
							{
								logger.Error(res.CMON__QUEUE_SIGNAL_UPDATED_FAIL);
								// A failed signal update puts the whole batch back.
								ReturnErrorUpdates(updateSignals.Cast<UpdateItem>().ToList());
							}
						}

						//удаляем устройства 
						if (deleteDevices.Count > 0)
						{
							logger.Debug(res.CMON__QUEUE_OBJECT_UPDATED + deleteDevices.Count + res.CMON__QUEUE_DEVICE_DELETED);
							foreach (var item in deleteDevices)
							{
								//ошибка удаления 
								if (!this.mSession.Delete(item))
								{
									var errorUpdateList = new List<UpdateItem>();
									// The device came from the update line, so it goes back there
									// when its deletion fails.
									errorUpdateList.Add(item as UpdateItem);
									ReturnErrorUpdates(errorUpdateList);
									logger.Error(res.CMON__QUEUE_DEVICE_DELETED_FAIL);
								}
							}
						}

						//*********************Удаления************************//

						//обновляем очередь
						if (this.deleteLine.ActiveReadBuffer.Count == 0)
						{
							logger.Debug(res.CMON__QUEUE_DELETE_UPDATED);
							this.deleteLine.Update();
						}

						IList<DeleteItem> deleteList = new List<DeleteItem>();

						while (this.deleteLine.ActiveReadBuffer.Count > 0)
						{
							DeleteItem item = this.deleteLine.ActiveReadBuffer.Next();
							// A DeleteItem that is not a DataItem is taken off the buffer without
							// any session call.
							if (item is DataItem)
							{
								logger.Debug(res.CMON__QUEUE_DEVICE_DELETE_STARTED + (item as DataItem).Description);
								if (!this.mSession.Delete(item as DataItem))
								{
									deleteList.Add(item);
									logger.Error(res.CMON__QUEUE_DEVICE_DELETED_FAIL2);
								}
							}
						}
						if (deleteList.Count > 0)
						{
							ReturnErrorDeletes(deleteList);
						}
					}
					else
					{
						logger.Debug(res.CMON__SKIP_PROCESS_OPERATIONS);
					}

					// Leftovers on any read side come from put-backs or from the skipped update
					// and delete stage. Items still on a write side are not counted.
					if (this.insertLine.ActiveReadBuffer.Count > 0 || this.updateLine.ActiveReadBuffer.Count > 0 || this.deleteLine.ActiveReadBuffer.Count > 0)
					{
						ExecErrorOccured(ContinuousMonitorError.WritingFailed);
					}
					return true;
				}
			}
			return false;
		}

		#endregion

		 #region Возврат обработки в очереди 

		/// <summary>
		/// Adds to the read side, not the write side, so these items come before newer ones; Add
		/// results are ignored.
		/// </summary>
		private void ReturnErrorHistory(IList<BufferItem> cache)
		{
			foreach (var item in cache)
			{
				bool success = this.insertLine.ActiveReadBuffer.Add(item);
			}
		}

		private void ReturnErrorUpdates(IList<UpdateItem> cache)
		{
			foreach (var item in cache)
			{
				bool success = this.updateLine.ActiveReadBuffer.Add(item);
			}
		}

		private void ReturnErrorDeletes(IList<DeleteItem> cache)
		{
			foreach (var item in cache)
			{
				this.deleteLine.ActiveReadBuffer.Add(item);
			}
		}

		#endregion 

		#region Обработка ошибок 

		/// <summary>
		/// Called from both Process and processActions, so a single failed pass can raise several
		/// errors in a row.
		/// </summary>
		private void ExecErrorOccured(ContinuousMonitorError error)
		{
			if (OnErrorOccured != null)
				OnErrorOccured(error);
		}

		#endregion
	}
}
