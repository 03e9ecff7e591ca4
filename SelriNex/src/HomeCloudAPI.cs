/*
 * Connects a client to a remote host in stages: account area check, service area lookup, login,
 * profile fetch, an optional wake of the host, then NAT tunnel library init and make-call. A
 * constructor runs the stages once through run. A caller then polls reConnect, which reads
 * natState and resumes at the stage after the last one that succeeded. It returns 1 when
 * connected, 2 offline, 3 for a credential error, 4 for a NAT limit, 5 when no host exists, and
 * otherwise 0. NAT client events arrive in natnalclientStateChange, which updates natState,
 * ConnectState and IsInit and starts profile updates, hangups and deinit/init cycles. All stages
 * share clientProfile, which is read after each apiproxy call for errStateCode and devicestatus.
 */
using SelriNex.API;
using SelriNex.Data;
using SelriNex.Utility;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;

namespace SelriNex
{
    public class HomeCloudAPI
    {
        /// <summary>
        /// Remembers the constructor's wake choice so the stages that reConnect reruns use the same
        /// setting.
        /// </summary>
        private bool useWoW = false;
        /// <summary>
        /// The same instance is handed to natClient in run, so NAT events and server calls see one
        /// profile.
        /// </summary>
        public ClientProfile clientProfile = new ClientProfile();
        /// <summary>
        /// Only appended to by WriteResponseMessage; starting from null works because C# string
        /// concatenation treats null as empty.
        /// </summary>
        public string responseMessage = null;
        public ApiProxy apiproxy = new ApiProxy();
        /// <summary>
        /// The path is wrapped in quotes so that spaces in the local application data folder stay
        /// inside one argument.
        /// </summary>
        public string arguments = "--config-file=\"" + System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\natnl\\UAC.cfg\"";
        public bool CreateNoWindow = true;
        /// <summary>
        /// The stage text that reConnect dispatches on; every literal assigned here must match a
        /// string compared there exactly, or that state falls through to the final return of 0.
        /// </summary>
        public string natState = "";
        public string asusnatPort = null;
        /// <summary>
        /// One CSV log per instance, named from the creation time down to the second.
        /// </summary>
        public Log log = new Log("client" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv");
        natsdkclient natClient = new natsdkclient();
        /// <summary>
        /// Mirrors the codes reConnect returns: 1 after MAKECALL_OK, 4 on a NAT limit, and 0 while
        /// work is pending.
        /// </summary>
        public int ConnectState = 0;
        /// <summary>
        /// Set by reset and consumed by reConnect, which then clears natState so the next poll
        /// restarts from the first stage.
        /// </summary>
        public bool isreset = false;
        /// <summary>
        /// True from the moment reConnect queues a NAT init or deinit until an INIT_OK, INIT_FAILED
        /// or MAKECALL_OK event; while it is true, reConnect returns 0 without acting.
        /// </summary>
        Boolean IsInit = false;
        /// <summary>
        /// Raised with "0", "1", "2" or "3" when the NAT client reports the tunnel type.
        /// </summary>
        public event natnaltypeCnange natnaltypeCnangeEvent;
        public delegate void natnaltypeCnange(string natnaltypeCnange);
        public HomeCloudAPI(string asusid, string password, string sid, string progkey)
        {
            // ServicePointManager is static, so this callback applies to every HTTPS request in
            // the process; it accepts a server certificate only when there are no policy errors.
            ServicePointManager.ServerCertificateValidationCallback =
    delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    { return sslPolicyErrors == SslPolicyErrors.None; };

            // Uses the CreateNoWindow field, whose default is true.
            run(asusid, password, CreateNoWindow, false, sid, progkey);
        }
        /// <summary>
        /// </summary>
        /// <param name="isCreateNoWindow">不show出視窗</param>
        public HomeCloudAPI(string asusid, string password, bool isCreateNoWindow, string sid, string progkey)
        {
            run(asusid, password, isCreateNoWindow, false, sid, progkey);
        }
        /// <summary>
        /// if wow = false 不做wol
        /// </summary>
        /// <param name="isCreateNoWindow">不show出視窗</param>
        /// <param name="isWow">有做wol</param>
        public HomeCloudAPI(string asusid, string password, bool isCreateNoWindow, bool isWow, string sid, string progkey)
        {
            run(asusid, password, isCreateNoWindow, isWow, sid, progkey);
        }
        /// <summary>
        /// First stage. A failure with errStateCode "2" becomes "ac or pw error", which reConnect
        /// reports as 3 and does not retry; any other failure leaves "listattachablearea fail",
        /// which reConnect retries from this stage.
        /// </summary>
        public bool do_listattachablearea()
        {
            String responseMessage = apiproxy.listattachablearea(clientProfile);
            WriteResponseMessage(responseMessage);

            // A response counts as failed when it contains "Fail"; any other text, including an
            // empty one, counts as success.
            if (responseMessage.Contains("Fail"))
            {
                if (clientProfile.errStateCode == "2")
                {
                    natState = "ac or pw error";
                    log.WriteLogCSV("listattachablearea", clientProfile.errStateCode);
                    return false;
                }
                natState = "listattachablearea fail";
                log.WriteLogCSV("listattachablearea", clientProfile.errStateCode);
                return false;
            }
            natState = "listattachablearea OK";
            log.WriteLogCSV("listattachablearea", "0");
            return true;
        }

        /// <summary>
        /// Second stage. "getservicearea OK" makes reConnect resume at login, and "getservicearea
        /// fail" makes it retry this stage.
        /// </summary>
        public bool do_getservicearea()
        {
            string responseMessage = apiproxy.getservicearea(clientProfile);
            WriteResponseMessage(responseMessage);

            if (responseMessage.Contains("Fail"))
            {
                log.WriteLogCSV("getservicearea", clientProfile.errStateCode);
                natState = "getservicearea fail";
                return false;
            }
            else
            {
                log.WriteLogCSV("getservicearea", "0");
                natState = "getservicearea OK";
                return true;
            }

        }
        /// <summary>
        /// Third stage. "login fail" makes reConnect retry login, and "login OK" makes it resume at
        /// the profile fetch.
        /// </summary>
        public bool do_login()
        {
            string responseMessage = apiproxy.login(clientProfile);
            WriteResponseMessage(responseMessage);

            if (responseMessage.Contains("Fail"))
            {
                log.WriteLogCSV("login", clientProfile.errStateCode);
                natState = "login fail";
                return false;
            }
            else
            {
                log.WriteLogCSV("login", "0");
                natState = "login OK";
                return true;
            }

        }
        /// <summary>
        /// Also called by do_wow and redowakeupdevice to refresh devicestatus. "listprofile OK"
        /// leads reConnect straight to NAT configuration.
        /// </summary>
        public bool do_listprofile()
        {
            string responseMessage = apiproxy.listprofile(clientProfile);
            WriteResponseMessage(responseMessage);

            if (responseMessage.Contains("Fail"))
            {
                log.WriteLogCSV("listprofile", clientProfile.errStateCode);
                natState = "listprofile fail";
                return false;
            }
            else
            {
                log.WriteLogCSV("listprofile", "0");
                natState = "listprofile OK";
                return true;
            }
        }
        /// <summary>
        /// Chooses which devicestatus values mean asleep from devicedesctype. A type that is
        /// neither known value needs isHostExist, or the stage ends as "not HostExist", which
        /// reConnect reports as 5. After the wake and refresh, devicestatus "2" sets "wow OK", and
        /// reConnect takes that as ready for NAT init. For example, an "intel" host with status "0"
        /// and isWoW true gets a wake. If the refresh then reads "2", the state is "wow OK"; if it
        /// still reads "0", it is "wow fail".
        /// </summary>
        public bool do_wow(bool isWoW)
        {
            string responseMessage = "";

            string asleepStatus1 = "", asleepStatus2 = "";
            if(clientProfile.devicedesctype=="realtek")
            {
                asleepStatus1 = "4";
                asleepStatus2 = "4";
            }
            else if(clientProfile.devicedesctype== "intel")
            {
                asleepStatus1 = "0";
                asleepStatus2 = "4";

            }
            else
            {
                if(clientProfile.isHostExist)
                {

                }
                else
                {
                    natState = "not HostExist";
                    return false;
                }

            }

            // For "realtek" both asleep statuses are "4", and for "intel" they are "0" and "4". When
            // the host exists but the type is neither, both stay "", so a wake is sent only if
            // devicestatus is also "".
            if (isWoW && (clientProfile.devicestatus == asleepStatus1 || clientProfile.devicestatus == asleepStatus2))
            {
                responseMessage = apiproxy.wakeupdevice(clientProfile);
                WriteResponseMessage(responseMessage);

                if (responseMessage.Contains("Fail"))
                {
                    log.WriteLogCSV("wow", clientProfile.errStateCode);
                    log.WriteLogCSV("devicestatus", clientProfile.devicestatus);
                    natState = "wow fail";
                    return false;
                }

                // Blocks the calling thread for 15 s to give the host time to wake before the
                // profile is read again; called from a UI thread, this freezes the form.
                Thread.Sleep(15000);
            }

            do_listprofile();

            // A host still asleep is a wake failure only when a wake was asked for; without
            // isWoW it falls through to "offline".
            if (isWoW && (clientProfile.devicestatus == asleepStatus1 || clientProfile.devicestatus == asleepStatus2))
            {
                log.WriteLogCSV("wow", clientProfile.errStateCode);
                log.WriteLogCSV("devicestatus", clientProfile.devicestatus);
                natState = "wow fail";
                return false;

            }
            else if (clientProfile.devicestatus == "2")
            {
                log.WriteLogCSV("wow", clientProfile.errStateCode);
                log.WriteLogCSV("devicestatus", clientProfile.devicestatus);
                natState = "wow OK";
                return false;
            }
            else
            {

                // Any status other than asleep-with-wake or "2" ends as "offline", which reConnect
                // reports as 2 on every later poll.
                log.WriteLogCSV("Connection Fail", clientProfile.devicestatus);
                natState = "offline";
                WriteResponseMessage("無法連線");
                return false;
            }
        }
        /// <summary>
        /// Subscribes to NAT events and shares clientProfile with natClient before validation, so
        /// both are in place even when validation fails. The stages then run in fixed order and
        /// stop at the first failure, leaving natState at the failed stage for reConnect to resume
        /// from.
        /// </summary>
        bool run(string asusid, string password, bool isCreateNoWindow, bool isWoW, string sid, string progkey)
        {
            natClient.natnalStateEvent += natnalclientStateChange;
            natClient.cp = clientProfile;




            if (validate(asusid, password))
            {
                log.WriteLogCSV("start", "0");

                ConnectState = 0;

                useWoW = isWoW;
                clientProfile.asusid = asusid;
                clientProfile.password = password;
                // sid and progkey replace the profile's values only when they are non-empty.
                if (!String.IsNullOrEmpty(sid))
                {
                    clientProfile.sid = sid;
                }
                if (!String.IsNullOrEmpty(progkey))
                {
                    clientProfile.progkey = progkey;
                }

                if (!do_listattachablearea())
                {
                    return false;
                }
                if (!do_getservicearea())
                {
                    return false;
                }
                if (!do_login())
                {
                    return false;
                }

                if (!do_listprofile())
                {
                    return false;
                }

                if (!do_wow(isWoW))
                {
                    return false;
                }
            }

            return false;


        }


        /// <summary>
        /// Only raises the flag; the restart takes effect on the next reConnect poll, and waits
        /// while IsInit is true.
        /// </summary>
        public bool reset()
        {
            isreset = true;

            return true;
        }
      

        bool updateprofile()
        {

            // Builds the JSON by plain concatenation, so the result is
            // {"publicip":"…","nattype":"…","macaddr":"…"} with each value inserted as is.
            clientProfile.devicenat = "{\"publicip\":\"" + clientProfile.publicip + "\",\"nattype\":\"" + clientProfile.nattype + "\",\"macaddr\":\"" + clientProfile.macaddr + "\"}";
            string responseMessage = apiproxy.updateprofileClient(clientProfile);
            log.WriteLog(responseMessage);
            // Unlike the stages, this call is judged by the response containing "Success".
            if (responseMessage.Contains("Success"))
            {
                log.WriteLog("updateprofile OK");
                log.WriteLogCSV("updateprofile", "0");
                return true;
            }
            else
            {
                log.WriteLogCSV("updateprofile", clientProfile.errStateCode);
                log.WriteLog("updateprofile Fail");
                return false;

            }
        }

        /// <summary>
        /// Each check below is a separate Contains test, so one message can trigger several
        /// branches. Only the NAT limit branch returns early. Exceptions are shown in a message box
        /// instead of passing back into the NAT client.
        /// </summary>
        void natnalclientStateChange(string natnalclientstateResume)
        {
            try
            {

                log.WriteLogCSV(natnalclientstateResume, "log");

                // Returns before the other checks. ConnectState 4 makes reConnect return 4
                // whatever natState holds.
                if (natnalclientstateResume.Contains("nat__limit"))
                {

                    ConnectState = 4;
                    natState = "nat limit";
                    return;
                }

                if (natnalclientstateResume.Contains("NATNL_TNL_EVENT_KA_TIMEOUT"))
                {
                    // For "NATNL_TNL_EVENT_KA_TIMEOUT" followed by a newline and "call id : 3",
                    // the replacements leave "3", which parses to 3 and is hung up. A parse
                    // failure is caught and logged with "-1", so the checks below still run.
                    String callid = natnalclientstateResume;
                    if (callid.Contains("call id : "))
                    {
                        try
                        {
                            callid = callid.Replace("NATNL_TNL_EVENT_KA_TIMEOUT", "");
                            callid = callid.Replace(Environment.NewLine, "");
                            callid = callid.Replace("call id : ", "");

                            int calli = Convert.ToInt32(callid.Trim());
                            string hangupResult = natClient.Call_natnl_hangup_call(calli);

                            if (hangupResult.Contains("Success"))
                            {
                                log.WriteLogCSV("nat hangup", "0");
                            }
                            else
                            {
                                log.WriteLogCSV("nat hangup", clientProfile.errStateCode);
                            }
                        }
                        catch (Exception e)
                        {
                            log.WriteLogCSV(e.ToString(), "-1");
                        }
                    }
                }
                // Sends the detected publicip, nattype and macaddr to the server through
                // updateprofile.
                if (natnalclientstateResume.Contains("NATNL_TNL_EVENT_NAT_TYPE_DETECTED"))
                {

                    log.WriteLog("NATNL_TNL_EVENT_NAT_TYPE_DETECTED");
                    updateprofile();
                }
                // "init OK" makes the next reConnect poll request the call.
                if (natnalclientstateResume.Contains("NATNL_TNL_EVENT_INIT_OK"))
                {

                    natState = "init OK";
                    log.WriteLogCSV("nat init", "0");
                    IsInit = false;

                }

                // "make call OK" makes reConnect return 1 from now on.
                if (natnalclientstateResume.Contains("NATNL_TNL_EVENT_MAKECALL_OK"))
                {

                    log.WriteLogCSV("nat makecall", "0");
                    natState = "make call OK";
                    ConnectState = 1;
                    IsInit = false;

                }
                if (natnalclientstateResume.Contains("nat_type 1 is tcp"))
                {
                    log.WriteLogCSV("nat tnl_type", "1 is tcp");
                    // The null check skips raising the event when nothing is subscribed.
                    if(natnaltypeCnangeEvent!=null)
                    {
                        natnaltypeCnangeEvent("1");
                    }
                  
                }
                if (natnalclientstateResume.Contains("nat_type 2 is turn"))
                {
                    log.WriteLogCSV("nat tnl_type", "2 is turn");
                    if (natnaltypeCnangeEvent != null)
                    {
                        natnaltypeCnangeEvent("2");
                    }

                }
                if (natnalclientstateResume.Contains("nat_type 3 is udp"))
                {
                    log.WriteLogCSV("nat tnl_type", "3 is udp");
                    if (natnaltypeCnangeEvent != null)
                    {
                        natnaltypeCnangeEvent("3");
                    }

                }
                if (natnalclientstateResume.Contains("nat_type 0 is unknown"))
                {
                    log.WriteLogCSV("nat tnl_type", "0 is unknown");
                    if (natnaltypeCnangeEvent != null)
                    {
                        natnaltypeCnangeEvent("0");
                    }

                }
                // "init fail" makes reConnect set the config and init again.
                if (natnalclientstateResume.Contains("NATNL_TNL_EVENT_INIT_FAILED"))
                {

                    natState = "init fail";
                    log.WriteLogCSV("nat init", "-1");
                    IsInit = false;

                }

                // "makecall fail" makes reConnect request the call again. IsInit is not touched
                // here.
                if (natnalclientstateResume.Contains("NATNL_TNL_EVENT_MAKECALL_FAILED"))
                {

                    natState = "makecall fail";
                    log.WriteLogCSV("nat makecall", "-1");


                }

                if (natnalclientstateResume.Contains("NATNL_TNL_EVENT_IP_CHANGED"))
                {
                    log.WriteLogCSV("nat IP CHANGED", "0");
                    // The deinit is queued on the thread pool instead of running inside the
                    // callback. Its DEINIT_OK event then calls natinit, so an IP change leads to a
                    // full deinit and init cycle.
                    ThreadPool.QueueUserWorkItem(callback =>
                    {
                        natClient.Call_natnl_lib_deinit();
                    });
                }
                if (natnalclientstateResume.Contains("NATNL_TNL_EVENT_DEINIT_FAIL"))
                {
                    log.WriteLogCSV("nat DEINIT", "-1");
                    // Retries the deinit at once, inside the callback, on each DEINIT_FAIL event.
                    natClient.Call_natnl_lib_deinit();
                }
                if (natnalclientstateResume.Contains("NATNL_TNL_EVENT_DEINIT_OK"))
                {
                    log.WriteLogCSV("nat deinit", "0");
                    // Each successful deinit is followed by a fresh init, including one started
                    // through doDeinit; the INIT_OK or INIT_FAILED event that follows sets
                    // natState.
                    natClient.natinit();
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }

        }

       /// <summary>
       /// This repeats wake (only when isWoW) and profile refresh at least once, and at most
       /// redoTimes times, stopping early when devicestatus is "2". It waits 1 s between the wake
       /// and the refresh.
       /// On failure it returns the collected responses; on success it returns "OK".
       /// </summary>
       public string redowakeupdevice(Boolean isWoW, int redoTimes)
        {
            String responseMessage = "";
            int i = 0;
            do
            {


                if (isWoW) responseMessage += apiproxy.wakeupdevice(clientProfile);
                i += 1;
                log.WriteLogCSV("wow", clientProfile.errStateCode);
                Thread.Sleep(1000);
                // A bool concatenated to a string gives "True" or "False", so each pass adds text
                // such as "do_listprofile False" to the collected responses.
                responseMessage += "do_listprofile " + do_listprofile();

                log.WriteLogCSV("devicestatus", clientProfile.devicestatus);
                log.WriteLogCSV("dotimes", i + "");



            } while (i < redoTimes && clientProfile.devicestatus != "2");

            if (clientProfile.devicestatus == "2")
            {
                natState = "wow OK";

                return "OK";
            }
            else
            {
                natState = "wow fail";
                return responseMessage;
            }

        }
        /// <summary>
        /// Meant to be polled. Pending reset is handled first, so a cleared natState reaches the ""
        /// branch and restarts at the first stage. Terminal states are checked next and return
        /// their codes. Then IsInit blocks further work, and other states resume the chain.
        /// </summary>
        public int reConnect()
        {
            try
            {
                log.WriteLogCSV("reConnect " + natState + " " + IsInit, "0");

                if (isreset && !IsInit)
                {
                    natState = "";
                    isreset = false;
                    log.WriteLogCSV("reset", "0");
                }
                // Checked before any retry branch, so a NAT limit stops all further stages.
                if (natState == "nat limit" || ConnectState == 4)
                {

                    return 4;
                }
                if (natState == "ac or pw error")
                {
                    ConnectState = 3;
                    return 3;
                }
                if (natState == "offline")
                {
                    ConnectState = 2;
                    return 2;
                }
                if (natState == "make call OK")
                {
                    ConnectState = 1;
                    return 1;
                }
                if (natState == "not HostExist")
                {
                    ConnectState = 5;
                    return 5;
                }
                // The call has been requested and is waiting for a MAKECALL_OK or MAKECALL_FAILED
                // event, so nothing is done.
                if (natState == "makecall finish")
                {
                    return 0;
                }
                if (IsInit == true)
                {
                    return 0;
                }
                else if (natState == "wow fail")
                {

                    if (redowakeupdevice(useWoW, 1) != "OK")
                    {
                        return 0;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else if (natState == "init OK" || natState == "makecall fail")
                {


                    // A "Success" here only means the request went out; the connection is
                    // confirmed later by the MAKECALL_OK event.
                    String responseMessage = natClient.Call_natnl_make_call();
                    if (responseMessage.Contains("Success"))
                    {
                        natState = "makecall finish";
                        ConnectState = 0;

                        log.WriteLogCSV("nat makecall", "0");
                    }
                    else
                    {
                        natState = "makecall fail";
                        ConnectState = 0;


                        log.WriteLogCSV("nat makecall", "-1");
                    }
                    return 0;
                }
                else if ((natState == "wow OK" || natState == "init fail" || natState == "listprofile OK") && IsInit != true)
                {
                    // Copies the NAT config and ports from the profile fetched earlier.
                    natClient.setConfig(clientProfile.asusnatnlConfig);
                    WriteResponseMessage("set nat config OK");
                    log.WriteLogCSV("nat config", "0");
                    asusnatPort = clientProfile.asusnatnlPorts;


                    // Set before queueing so that a poll arriving while the work runs returns 0
                    // instead of starting a second init.
                    IsInit = true;


                    ThreadPool.QueueUserWorkItem(callback =>
                    {
                        // If the library was already initialised, this deinits instead; the
                        // DEINIT_OK event then calls natinit. issdkinit is set after the first
                        // natinit call and is not cleared here.
                        if (clientProfile.issdkinit)
                        {
                            log.WriteLogCSV("nat "+natClient.Call_natnl_lib_deinit(), "log");
                            log.WriteLogCSV("nat deinit", "-2");

                        }
                        else
                        {
                            log.WriteLogCSV(natClient.natinit(), "log");
                            log.WriteLogCSV("nat init", "-2");
                            clientProfile.issdkinit = true;
                        }
                    });

                    ConnectState = 0;
                    return 0;
                }
                else if (natState == "listattachablearea fail" || natState == "")
                {
                    if (!do_listattachablearea())
                    {
                        return 0;
                    }
                    if (!do_getservicearea())
                    {
                        return 0;
                    }
                    if (!do_login())
                    {
                        return 0;
                    }

                    if (!do_listprofile())
                    {
                        return 0;
                    }

                    if (!do_wow(useWoW))
                    {
                        return 0;
                    }
                    ConnectState = 0;
                }
                else if (natState == "listattachablearea OK" || natState == "getservicearea fail")
                {

                    if (!do_getservicearea())
                    {
                        return 0;
                    }
                    if (!do_login())
                    {
                        return 0;
                    }

                    if (!do_listprofile())
                    {
                        return 0;
                    }
                    if (!do_wow(useWoW))
                    {
                        return 0;
                    }
                    ConnectState = 0;
                }
                else if (natState == "getservicearea OK" || natState == "login fail")
                {


                    if (!do_login())
                    {
                        return 0;
                    }

                    if (!do_listprofile())
                    {
                        return 0;
                    }
                    if (!do_wow(useWoW))
                    {
                        return 0;
                    }
                    ConnectState = 0;
                }
                else if (natState == "login OK" || natState == "listprofile fail")
                {



                    if (!do_listprofile())
                    {
                        return 0;
                    }
                    if (!do_wow(useWoW))
                    {
                        return 0;
                    }

                }
                ConnectState = 0;
                return 0;


            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Appends the message followed by a newline, so the field holds one line per message in
        /// call order.
        /// </summary>
        public void WriteResponseMessage(String Message)
        {
            responseMessage = responseMessage + Message + Environment.NewLine;
        }
        /// <summary>
        /// The result of the deinit arrives later as DEINIT events, and DEINIT_OK runs natinit
        /// again.
        /// </summary>
        public String doDeinit()
        {
            return natClient.Call_natnl_lib_deinit();
        }
        /// <summary>
        /// Null and empty count alike. On failure, run skips every stage and natState stays "".
        /// </summary>
        Boolean validate(String asusid, String password)
        {
            if (String.IsNullOrEmpty(asusid) || String.IsNullOrEmpty(password))
            {
                WriteResponseMessage("asusid or password IsNullOrEmpty");
                return false;

            }

            return true;
        }
    }


}
