using System;
using System.Threading;
using System.Threading.Tasks;

namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// Класс расширения стандарных методов работы с задачами
	/// </summary>
	public static class TaskUtils
	{
		/// <summary>
		/// Blocks the calling thread for the delay. Cancellation and any other error are swallowed,
		/// so the method returns early without notice.
		/// </summary>
		public static void DelayFor(int timeInMillis, CancellationToken? token = null)
		{
			try
			{
				Task.Run(async () =>
				{
					await Task.Delay(timeInMillis, (token == null) ? CancellationToken.None : (CancellationToken)token);
				}).Wait();
			}
			catch (Exception) { }
		}
		/// <summary>
		/// The exception passed on arrives wrapped in an AggregateException because of Wait().
		/// </summary>
		public static void DelayFor(int timeInMillis, Action<Exception> errorAction, CancellationToken? token = null)
		{
			try
			{
				Task.Run(async () =>
				{
					await Task.Delay(timeInMillis, (token == null) ? CancellationToken.None : (CancellationToken)token);
				}).Wait();
			}
			catch (Exception ex)
			{
				errorAction(ex);
			}
		}

		/// <summary>
		/// If the token is already cancelled, the task is cancelled before it runs. Cancellation
		/// during the delay skips the action and only writes to the console.
		/// </summary>
		public static Task StartAfterDelay(int delayInSeconds, Action action, CancellationToken? token = null)
		{
			return Task.Run(async () =>
			{
				try
				{
					await Task.Delay(TimeSpan.FromSeconds(delayInSeconds), (token == null) ? CancellationToken.None : (CancellationToken)token);
					action?.Invoke();
				}
				catch (OperationCanceledException)
				{
					Console.WriteLine("Task was cancelled.");
				}
			}, (token == null) ? CancellationToken.None : (CancellationToken)token);
		}

		/// <summary>
		/// Запускает задачу действия после выполнения внешней задачи или по истечении таймаута
		/// </summary>
		/// <param name="successAction">действие которое необходимо выполнить после выполнения контрольной задачи или по таймауту</param>
		/// <param name="waitingFor">контрольная задача</param>
		/// <param name="timeoutInMillis">таймаут ожидания выполнения контрольной задачи в милисекундах</param>
		/// <param name="waitingDelay">интервал проверок выполнения контрольной задачи</param>
		/// <param name="stateObj">необязательное состояние контрольной задачи</param>
		public static Task WaitForOrTimeout(
			Action successAction,
			Func<object, bool> waitingFor,
			int timeoutInMillis,
			int waitingDelay = 100,
			object stateObj = null)
		{
			return Task.Run(async () =>
			{
				Task watingTask = Task.Run(async () =>
				{
					// Polls the predicate every waitingDelay ms. This loop is not stopped by the
					// timeout.
					while (!waitingFor(stateObj))
					{
						await Task.Delay(waitingDelay);
					}
				});

				// Resumes when the predicate turns true, when it throws, or after timeoutInMillis,
				// whichever comes first.
				await Task.WhenAny(watingTask, Task.Delay(timeoutInMillis));

				// Runs in every case, so it cannot tell success from a timeout.
				successAction?.Invoke();
			});
		}

		/// <summary>
		/// Вывод сообщения в консоль
		/// </summary>
		/// <param name="message">текст сообщения</param>
		public static void ConsoleLog(string message)
		{
			var str = DateTime.Now.ToString("HH:mm:ss.fff");
			var threadId = Thread.CurrentThread.ManagedThreadId;
			var defaultColor = Console.ForegroundColor;

			Console.ForegroundColor = ConsoleColor.Gray;
			// Example: "14:03:07.250 [5] :: text". The previous console color is restored
			// afterwards.
			Console.WriteLine($"{str} [{threadId}] :: {message}");
			Console.ForegroundColor = defaultColor;
		}
	}
}
