using System;
using System.Threading;
using System.Xml;
using Aras.Client.Controls;
using Stubs.Server;

namespace Host
{
    static partial class Program
    {
        /// <summary>`updatecheck server-state.xml client-url`: creates the update checker as the page does, hands it the
        /// server stand-in and the database's settings (from the state file), asks whether a check is due, checks,
        /// refreshes when due and asks again. The vendor's service is reached through http_proxy (see README).</summary>
        static void UpdateCheck(string[] args)
        {
            InnovatorServer server = new InnovatorServer(args[0]);
            XmlElement settings = server.State.DocumentElement;
            CheckUpdateHelperComWrapper helper = new CheckUpdateHelperComWrapper();
            helper.SetInnovatorServerConnection(server);
            helper.Initialize(args[1]);
            helper.InnovatorServerKey = settings.GetAttribute("key");
            helper.InnovatorCoreVersion = settings.GetAttribute("core_version");
            helper.LanguageCodeList = settings.GetAttribute("languages");
            Print("settings", helper.InnovatorServerKey, helper.InnovatorCoreVersion, helper.LanguageCodeList);

            AutoResetEvent done = new AutoResetEvent(false);
            bool due = false;
            ScriptFunction isNeed = new ScriptFunction(ar => { due = helper.EndIsNeedCheckUpdates(ar); done.Set(); });
            helper.BeginIsNeedCheckUpdates(isNeed, "isNeedCheck");
            done.WaitOne();
            Print("due", due);

            helper.BeginCheckNewUpdates(helper.InnovatorCoreVersion, helper.LanguageCodeList.Split(','), helper.InnovatorServerKey,
                new ScriptFunction(ar => { Print("updates", helper.EndCheckNewUpdates(ar).OuterXml); done.Set(); }), "checkNew");
            done.WaitOne();

            if (!due)
                return;
            helper.RefreshUpdateInfo();
            Print("refresh");
            // RefreshUpdateInfo reports nothing: ask again, as the page's next visit would, until the server has stored it
            for (int i = 0; i < 100 && due; i++)
            {
                Thread.Sleep(100);
                helper.BeginIsNeedCheckUpdates(isNeed, "isNeedCheck");
                done.WaitOne();
            }
            Print("due", due);
            Print("stored", server.State.DocumentElement["Update"].OuterXml);
            Thread.Sleep(1000); // lets the client-service call (StoreToVersionFile) land before the process ends
        }

        /// <summary>Plays a page script function: the helper calls it by late binding as call(thisArg, asyncResult).</summary>
        class ScriptFunction
        {
            readonly Action<IAsyncResult> body;

            public ScriptFunction(Action<IAsyncResult> body)
            {
                this.body = body;
            }

            public void call(object thisArg, object ar)
            {
                Print("callback", thisArg ?? "null", ar.GetType().Name, ((IAsyncResult)ar).AsyncState);
                body((IAsyncResult)ar);
            }
        }
    }
}
