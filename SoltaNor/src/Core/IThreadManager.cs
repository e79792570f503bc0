using System;
using System.Threading;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
    /// <summary>
    /// Ein Dienst, um Threads zu verwalten.
    /// </summary>
    public interface IThreadManager : IStorable, IDisposable
    {
        /// <summary>
        /// Wird ausgelöst, wenn ein neuer Thread gestartet wird.
        /// </summary>
        event EventHandler<TaskEventArgs> TaskStart;

        /// <summary>
        /// Wird ausgelöst, wenn ein Thread aus der Ferne abgebrochen wurde.
        /// </summary>
        event EventHandler<TaskEventArgs> TaskAbort;

        /// <summary>
        /// Wird ausgelöst, wenn ein Thread beendet wird.
        /// </summary>
        event EventHandler<TaskEventArgs> TaskEnd;

        /// <summary>
        /// Fordert die Vergabe einer Task-Identifikationsnummer.
        /// </summary>
        string GetNewTaskId();

        /// <summary>
        /// Führt eine synchronisierte oder asynchronisierte Aktion aus.
        /// </summary>
        void RunTask(string taskId, ThreadStart task);

        /// <summary>
        /// Runs the task inside the registered ISingleThreadContext whose Id equals syncContext;
        /// check first with SupportsSingleThreadContext.
        /// </summary>
        void RunTaskSingleThreaded(string taskId, string syncContext, ThreadStart task);

        /// <summary>
        /// Bricht alle Aktionen ab.
        /// </summary>
        void AbortAllTasks();
                
        bool IsTaskRunning(string taskId);

        /// <summary>
        /// When false, tasks run on a single thread instead of on parallel threads.
        /// </summary>
        bool UseMultiThreading { get; set; }

        /// <summary>
        /// The upper bound on threads running at the same time.
        /// </summary>
        int MaxThreadCount { get; set; }
        
        void RegisterSingleThreadContext(ISingleThreadContext context);

        bool SupportsSingleThreadContext(string id);

        int ActiveThreadCount { get; }
    }
}
