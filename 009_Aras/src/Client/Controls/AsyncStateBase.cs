/*
 * Async-state object that is itself handed to callers as an IAsyncResult. It carries the caller's
 * callback and state, plus the inner IAsyncResult of the underlying delegate call in Result, which
 * End methods use to finish that call.
 */
using System;
using System.Threading;

namespace Aras.Client.Controls
{
    class AsyncStateBase : IAsyncResult
    {
        public AsyncStateBase(AsyncCallback callback, object state)
        {
            Callback = callback;
            AsyncState = state;
        }

        public AsyncCallback Callback { get; set; }
        
        public object AsyncState { get; set; }

        public IAsyncResult Result { get; set; }

        public WaitHandle AsyncWaitHandle
        {
          get { throw new NotImplementedException(); }
        }

        public bool CompletedSynchronously
        {
          get { throw new NotImplementedException(); }
        }

        public bool IsCompleted
        {
          get { throw new NotImplementedException(); }
        }
    }
}
