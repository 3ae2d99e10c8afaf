/*
 * Base for background jobs. Callers chain OnStart, OnProgress and OnDone, then call Run, which
 * executes Work on the thread pool. Start, progress and result callbacks are posted through
 * UIThread.Post. An exception from Work becomes LastError text handed to the result callback with
 * default(T). A lock-guarded isDone flag drops progress callbacks that reach the UI thread after
 * the result has been scheduled.
 */
using System;
using System.Threading.Tasks;
using Common;

namespace MHW.Mod {
    public delegate void OnTaskProgress(int progress, int all, String message);
    public delegate void OnTaskResult<T>(T r, String msg);

    public abstract class ModTask<T> {
        protected ModManager modManager;
        public abstract String GetName();

        private OnTaskResult<T> onResult;
        private OnTaskProgress onProgress;
        private System.Action onStart;
        /// <summary>
        /// Set only when a result callback exists, just before that callback is posted.
        /// </summary>
        private bool isDone;

        /// <summary>
        /// Reset by Run, set by Cancel, read through IsCancel. Work is given no other cancellation
        /// signal.
        /// </summary>
        private bool isCancel;

        public ModTask(ModManager modManager) {
            this.modManager = modManager;
        }

        public ModTask<T> OnStart(System.Action onStart) {
            this.onStart = onStart;
            return this;
        }
        public ModTask<T> OnProgress(OnTaskProgress onProgress) {
            this.onProgress = onProgress;
            return this;
        }
        public ModTask<T> OnDone(OnTaskResult<T> onResult) {
            this.onResult = onResult;
            return this;
        }

        protected void Post(System.Action action) {
            UIThread.Post(action);
        }

        public string LastError { get; protected set; }
        protected abstract T Work(OnTaskProgress OnProgress);

        /// <summary>
        /// async void, so callers cannot await completion. OnDone is the only completion signal.
        /// Resetting the flags first lets the same task object be run again.
        /// </summary>
        async public void Run() {
            lock (this) {
                isDone = false;
                isCancel = false;
                LastError = null;
            }
            await Task.Run(() => {
                Post(this.onStart);
                T rs = default(T);
                try {
                    rs = this.Work(delegate (int p, int all, String msg) {
                        if (this.onProgress != null) {
                            // The isDone check runs on the UI thread when the posted call
                            // executes, so progress queued before the result is dropped once the
                            // result has been scheduled.
                            Post(delegate {
                                lock (this) {
                                    if (isDone) {
                                        return;
                                    }
                                }
                                this.onProgress(p, all, msg);
                            });
                        }
                    });
                } catch (Exception e) {
                    LastError = e.Message+"\n"+e.StackTrace;
                } catch {
                    this.LastError = "other error";
                }
                // With no result callback, isDone is never set and the outcome is only visible
                // through LastError.
                if (this.onResult != null) {
                    lock (this) {
                        isDone = true;
                    }
                    Post(delegate {
                        this.onResult(rs, LastError);
                    });
                }
            });
        }

        public bool IsCancel() {
            lock (this) {
                return isCancel;
            }
        }

        public void Cancel() {
            lock (this) {
                isCancel = true;
            }
        }
    }
}
