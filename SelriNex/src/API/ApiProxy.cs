/*
 * Wraps each remote call of the member and device services in one method that takes a
 * ClientProfile, builds a request object from its fields, posts the text through postData and
 * parses the XML reply. Most methods return a readable log string and report the outcome through
 * clientProfile.errStateCode: the reply's status text, or -1 when parsing or a node lookup throws.
 * Successful replies also write values back into the profile, such as tickets, device ids, host
 * URLs, tokens and access codes, and later calls read those values. So order matters: a login
 * before keepalive or profile updates, listattachablearea before calls that need aaespweb,
 * deviceidMD5 or accesscode, and a gateway lookup before token requests. Several device
 * identifiers are also kept in registry keys across runs.
 */
using SelriNex.API.Request;
using SelriNex.Data;
using SelriNex.Service;
using SelriNex.Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace SelriNex.API
{
/// <summary>
/// Holds no fields of its own; all state lives in the ClientProfile passed to each call. One
/// instance can serve several profiles, while calls on the same profile share and overwrite its
/// fields.
/// </summary>
public class ApiProxy
{
    // newregister
    public string newregister(ClientProfile clientProfile)
    {
        // Registers a new account through the service portal. The log string grows step by step
        // and is returned on every path, including exceptions, so callers read errStateCode for
        // the outcome and show the text to the user.
        var logs = "";
        try
        {
            var xmlDocument = new XmlDocument();
            logs+="[ NewRegister ]"+Environment.NewLine;
            // sgroup is "1" when registUserissEmail is true and "0" otherwise, and is passed to
            // NewRegister unchanged. The final "0" argument fills the slot that newregister2 lets
            // the caller choose as ignorehardwaredata.
            var sgroup="0";
            if (clientProfile.registUserissEmail)
            {
                sgroup="1";
            }
            var newRegister = new NewRegister(clientProfile.registUserID, clientProfile.registUserPW,
                clientProfile.registUserEmail, sgroup, clientProfile, "0");
            // postData returns an empty string after any network or HTTP failure, so this
            // comparison is the only transport failure signal. On this path errStateCode is not
            // written and keeps whatever an earlier call left in it.
            var xml = postData(clientProfile.serviceportal+"/member/newregister/", newRegister.ToString(), clientProfile);
            if (xml=="")
            {
                logs+="responseXML is NULL ,  Fail"+Environment.NewLine;
                return logs;
            }
            // LoadXml throws on malformed text, which ends in the catch with errStateCode set to
            // -1.
            xmlDocument.LoadXml(xml);
            if (xmlDocument!=null)
            {
                // Only status 0 and 999 get fixed messages, and any other status is echoed into
                // the log. In every case the raw status text becomes errStateCode, so callers
                // compare it with "0" for success. A reply without a status element throws a
                // NullReferenceException here and ends in the catch.
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    logs+="Success"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="999")
                    logs+="General Error ,  Fail"+Environment.NewLine;
                else
                    logs = logs+"NewRegister Fail , status ="+xmlDocument.DocumentElement
                        .SelectSingleNode("status")
                        .InnerText;
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                logs+="NewRegister Fail";
            }
            logs+=Environment.NewLine;
            return logs;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            logs = logs+"Fail "+ex+Environment.NewLine;
            return logs;
        }
    }

    // newregister2
    public string newregister2(ClientProfile clientProfile, string ignorehardwaredata)
    {
        // Performs the same registration as newregister, but the request and reply travel
        // AES-encrypted as Base64 text to serviceportalnotssl instead of serviceportal. The caller
        // supplies the ignorehardwaredata value.
        var logs = "";
        try
        {
            var xmlDocument = new XmlDocument();
            logs+="[ NewRegister ]"+Environment.NewLine;
            var sgroup="0";
            if (clientProfile.registUserissEmail)
                sgroup="1";
            var newRegister = new NewRegister(clientProfile.registUserID, clientProfile.registUserPW,
                clientProfile.registUserEmail, sgroup, clientProfile, ignorehardwaredata);
            // The same aes instance, key, 128-bit block size and 128-bit key size are reused for
            // DecryptData below, so the reply can only be read if the server encrypts it with
            // identical settings. EncryptData takes bytes and key by ref, which is why they are
            // held in variables.
            var aesCipher = new aes();
            var aesKey     = Encoding.UTF8.GetBytes("AES_KEY_16_BYTES");
            aes.nBlock nblock    = aes.nBlock.B128;
            aes.nKey   keySize = aes.nKey.K128;
            var bytes      = Encoding.UTF8.GetBytes(newRegister.ToString());
            var encrypted  = aesCipher.EncryptData(ref bytes, ref aesKey, nblock, keySize);
            var body = Convert.ToBase64String(encrypted);
            // The endpoint path is the same as in newregister; only the base URL and the encoded
            // body differ.
            var xml = postData(clientProfile.serviceportalnotssl+"/member/newregister/", body, clientProfile);
            if (xml=="")
            {
                logs+="responseXML is NULL ,  Fail"+Environment.NewLine;
                return logs;
            }
            // The reply must be Base64 text. A plain XML or HTML error page makes FromBase64String
            // throw a FormatException, which ends in the catch with errStateCode set to -1.
            var encryptedResponse = Convert.FromBase64String(xml);
            var decrypted = aesCipher.DecryptData(ref encryptedResponse, ref aesKey, nblock, keySize);
            xml=Encoding.UTF8.GetString(decrypted);
            xmlDocument.LoadXml(xml);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    logs+="Success"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="999")
                    logs+="General Error ,  Fail"+Environment.NewLine;
                else
                    logs = logs+"NewRegister Fail , status ="+xmlDocument.DocumentElement
                        .SelectSingleNode("status")
                        .InnerText;
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                logs+="NewRegister Fail";
            }
            logs+=Environment.NewLine;
            return logs;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            logs = logs+"Fail "+ex+Environment.NewLine;
            return logs;
        }
    }

    // keepalive
    public string keepalive(ClientProfile clientProfile)
    {
        // Sends a keep-alive to aaespweb using cusid and deviceticket from a login and deviceidMD5
        // from listattachablearea, so those calls must have run first. Statuses 1 and 7 get their
        // own messages, and every status is copied into errStateCode.
        string text      = "";
        string response = "";
        try
        {
            var xmlDocument  = new XmlDocument();
            var keepAlive = new KeepAlive(clientProfile.cusid, clientProfile.deviceidMD5,
                clientProfile.deviceticket);
            text+="[ KeepAlive ]"+Environment.NewLine;
            response=postData(clientProfile.aaespweb+"/aae/keepalive", keepAlive.ToString(), clientProfile);
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    text+="Success"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="1")
                    text+="Authentication Fail"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="7")
                    text+="Invalid xml document"+Environment.NewLine;
                else
                    text = text+"KeepAlive Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="KeepAlive Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+ex+Environment.NewLine;
            return text;
        }
    }

    // Updateiceinfo
    public string Updateiceinfo(ClientProfile clientProfile)
    {
        // Uploads clientProfile.iceinfo for the device named by NewGetdeviceid, the id that
        // Serverlogin stores. The log holds both the serialized request (string concatenation
        // calls its ToString) and the raw reply, so the sent values can be compared with status
        // codes 1, 3, 7 and 8.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var updateIceInfo = new UpdateIceInfo(clientProfile.cusid, clientProfile.NewGetdeviceid,
                clientProfile.deviceticket, clientProfile.iceinfo);
            text+="[ Updateiceinfo ]"+Environment.NewLine;
            text = text+updateIceInfo+Environment.NewLine;
            response=postData(clientProfile.aaespweb+"/aae/updateiceinfo", updateIceInfo.ToString(), clientProfile);
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            // The reply is parsed before it is appended to the log. A malformed reply therefore
            // never shows up as text, and the catch adds only the exception.
            xmlDocument.LoadXml(response);
            text = text+response+Environment.NewLine;
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    text+="Success"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="1")
                    text+="Authentication Fail"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="3")
                    text+="No Device Exist"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="7")
                    text+="Invalid xml document"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="8")
                    text+="Database error"+Environment.NewLine;
                else
                    text = text+"Updateiceinfo Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="Updateiceinfo Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            text = text+ex+Environment.NewLine;
            clientProfile.errStateCode="-1";
            return text;
        }
    }

    // updateprofile
    public string updateprofile(ClientProfile clientProfile)
    {
        // Pushes devicename, devicedesc and devicenat for the host device id NewGetdeviceid.
        // updateprofileClient posts the same request to the same endpoint; the only difference is
        // that it sends NewGetdeviceidClient, the id stored by login rather than by Serverlogin.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var updateProfile = new UpdateProfile(clientProfile.cusid, clientProfile.NewGetdeviceid,
                clientProfile.deviceticket, clientProfile.devicename, clientProfile.devicedesc, clientProfile.devicenat);
            text+="[ UpdateProfile ]"+Environment.NewLine;
            text = text+updateProfile+Environment.NewLine;
            response=postData(clientProfile.aaespweb+"/aae/updateprofile", updateProfile.ToString(), clientProfile);
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            // As in Updateiceinfo, parsing comes before logging the raw reply, so unparsable
            // replies appear only as exception text.
            xmlDocument.LoadXml(response);
            text = text+response+Environment.NewLine;
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    text+="Success"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="1")
                    text+="Authentication Fail"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="2")
                    text+="Invalid Service ID"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="3")
                    text+="No Device Exist"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="7")
                    text+="Invalid xml document"+Environment.NewLine;
                else
                    text = text+"UpdateProfile Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="UpdateProfile Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            text = text+ex+Environment.NewLine;
            clientProfile.errStateCode="-1";
            return text;
        }
    }

    // updateprofileClient
    public string updateprofileClient(ClientProfile clientProfile)
    {
        // Client-side counterpart of updateprofile. The status handling is duplicated line for
        // line, so a change to one method's codes has to be repeated in the other to keep them
        // alike.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var updateProfile = new UpdateProfile(clientProfile.cusid, clientProfile.NewGetdeviceidClient,
                clientProfile.deviceticket, clientProfile.devicename, clientProfile.devicedesc,
                clientProfile.devicenat);
            text+="[ UpdateProfile ]"+Environment.NewLine;
            text = text+updateProfile+Environment.NewLine;
            response=postData(clientProfile.aaespweb+"/aae/updateprofile", updateProfile.ToString(), clientProfile);
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            text = text+response+Environment.NewLine;
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    text+="Success"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="1")
                    text+="Authentication Fail"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="2")
                    text+="Invalid Service ID"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="3")
                    text+="No Device Exist"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="7")
                    text+="Invalid xml document"+Environment.NewLine;
                else
                    text = text+"UpdateProfile Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="UpdateProfile Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            text = text+ex+Environment.NewLine;
            clientProfile.errStateCode="-1";
            return text;
        }
    }

    // userbindtodevice_update
    public string userbindtodevice_update(ClientProfile clientProfile)
    {
        // Sends the nUser value bound to the host device NewGetdeviceid, together with cusid and
        // deviceticket from a login. Statuses 1, 7 and 8 get fixed messages, and the raw status
        // always ends up in errStateCode.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var userbindtodevice_update =
                new Userbindtodevice_update(clientProfile.cusid, clientProfile.NewGetdeviceid,
                    clientProfile.deviceticket, clientProfile.nUser);
            text+="[ userbindtodevice_update ]"+Environment.NewLine;
            text = text+userbindtodevice_update+Environment.NewLine;
            response=postData(clientProfile.aaespweb+"/aae/userbindtodevice_update",
                userbindtodevice_update.ToString(), clientProfile);
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            text = text+response+Environment.NewLine;
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    text+="Success"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="1")
                    text+="Authentication Fail"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="7")
                    text+="Invalid xml document"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="8")
                    text+="Database error"+Environment.NewLine;
                else
                    text = text+"userbindtodevice_update Fail , status ="+xmlDocument.DocumentElement
                        .SelectSingleNode("status")
                        .InnerText;
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="userbindtodevice_update Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            text = text+ex+Environment.NewLine;
            clientProfile.errStateCode="-1";
            return text;
        }
    }

    // Serverlogin
    public string Serverlogin(ClientProfile clientProfile)
    {
        // Logs the host side in and records the identifiers that later host calls need. It fixes
        // HCMAC in the registry under "nci" on first use, records the sent device id under
        // "nsdid", and posts the login. On success it copies cusid, both tickets, the assigned
        // device id and the relayinfo, stuninfo and turninfo lists into the profile.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            // The list is read on every call but used only while the "nci" key is empty. Once
            // stored, HCMAC comes from the registry, so later changes to the list do not change
            // it. With an empty list and no stored value, the method returns before any request
            // and leaves errStateCode untouched.
            var list = NIC.GETNIC();
            if (string.IsNullOrEmpty(RegistryKeys.GetRegistryKey("nci")))
            {
                if (list.Count<1)
                {
                    text = text+"no NetworkInterface"+Environment.NewLine;
                    return text;
                }
                // The first entry in the list's order is the one that becomes permanent under
                // "nci". login shares this key, so whichever of the two runs first fixes HCMAC for
                // both.
                clientProfile.HCMAC=list[0];
                text = text+"HCMAC ====== "+clientProfile.HCMAC+Environment.NewLine;
                RegistryKeys.SetRegistryKey("nci", clientProfile.HCMAC);
            }
            else
            {
                clientProfile.HCMAC=RegistryKeys.GetRegistryKey("nci");
            }
            // "nsdid" is written only while empty and is never read back. The login below always
            // sends the current NewSetdeviceid, whatever the registry holds.
            if (string.IsNullOrEmpty(RegistryKeys.GetRegistryKey("nsdid")))
            {
                RegistryKeys.SetRegistryKey("nsdid", clientProfile.NewSetdeviceid);
            }
            else
            {
                text = text+"SetDeviceID ====== "+clientProfile.NewSetdeviceid+Environment.NewLine;
            }
            text+="[ Login ]"+Environment.NewLine;
            var login = new Login(clientProfile.asusid.Trim(), clientProfile.password, clientProfile.NewSetdeviceid,
                clientProfile.devicename);
            // The request (through ToString2) and the raw reply are logged before the empty check,
            // so an empty reply still leaves a blank line in the log.
            response=postData(clientProfile.aaespweb+"/aae/login", login.ToString(), clientProfile);
            text = text+login.ToString2()+Environment.NewLine;
            text = text+response+Environment.NewLine;
            if (response=="")
            {
                text+="responseXML is NULL, Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    // Fields are read and assigned one at a time. If a later element such as
                    // deviceticket is missing, the exception leaves cusid and userticket already
                    // updated while errStateCode becomes -1.
                    text = text+"cusid : "+xmlDocument.DocumentElement.SelectSingleNode("cusid").InnerText+Environment
                        .NewLine;
                    clientProfile.cusid=xmlDocument.DocumentElement.SelectSingleNode("cusid").InnerText;
                    text = text+"userticket : "+xmlDocument.DocumentElement.SelectSingleNode("userticket").InnerText+
                           Environment.NewLine;
                    clientProfile.userticket=xmlDocument.DocumentElement.SelectSingleNode("userticket").InnerText;
                    text = text+"deviceticket : "+xmlDocument.DocumentElement.SelectSingleNode("deviceticket")
                               .InnerText+Environment.NewLine;
                    clientProfile.deviceticket=xmlDocument.DocumentElement.SelectSingleNode("deviceticket").InnerText;
                    text = text+"deviceid : "+xmlDocument.DocumentElement.SelectSingleNode("deviceid").InnerText+
                           Environment.NewLine;
                    clientProfile.NewGetdeviceid=xmlDocument.DocumentElement.SelectSingleNode("deviceid").InnerText;
                    // The server-assigned device id is kept under "gdid" so it survives restarts.
                    // The client-side login uses the separate key "cgdid" and field
                    // NewGetdeviceidClient.
                    RegistryKeys.SetRegistryKey("gdid", clientProfile.NewGetdeviceid);
                    // Each list is cleared before it is refilled, and the // XPath matches
                    // elements at any depth. A reply without relayinfo therefore leaves the list
                    // empty instead of holding the previous login's entries. For example, two
                    // relayinfo elements leave AAE_relayinfo with a count of 2.
                    clientProfile.AAE_relayinfo.Clear();
                    foreach (XmlNode xmlNode in xmlDocument.SelectNodes("//relayinfo"))
                    {
                        clientProfile.AAE_relayinfo.Add(xmlNode.InnerText);
                        text = text+"relayinfo : "+xmlNode.InnerText+Environment.NewLine;
                    }
                    clientProfile.AAE_stuninfo.Clear();
                    foreach (XmlNode xmlNode2 in xmlDocument.SelectNodes("//stuninfo"))
                    {
                        clientProfile.AAE_stuninfo.Add(xmlNode2.InnerText);
                        text = text+"stuninfo : "+xmlNode2.InnerText+Environment.NewLine;
                    }
                    clientProfile.AAE_turninfo.Clear();
                    foreach (XmlNode xmlNode3 in xmlDocument.SelectNodes("//turninfo"))
                    {
                        clientProfile.AAE_turninfo.Add(xmlNode3.InnerText);
                        text = text+"turninfo : "+xmlNode3.InnerText+Environment.NewLine;
                    }
                }
                else
                {
                    text = text+"login Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                }
                // On a non-zero status none of the ticket, id or list fields are touched, so they
                // keep the values from the last successful login.
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="login Fail";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // login
    public string login(ClientProfile clientProfile)
    {
        // Client-side twin of Serverlogin. The "nci" handling is shared, but the sent device id is
        // recorded under "cnsdid", and the assigned id goes to NewGetdeviceidClient and the
        // "cgdid" key, so host and client ids stay apart on one machine. It logs MD5MAC and
        // MD5MAC2 instead of the request.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var list = NIC.GETNIC();
            if (string.IsNullOrEmpty(RegistryKeys.GetRegistryKey("nci")))
            {
                if (list.Count<1)
                {
                    text = text+"no NetworkInterface"+Environment.NewLine;
                    return text;
                }
                clientProfile.HCMAC=list[0];
                text = text+"HCMAC ====== "+clientProfile.HCMAC+Environment.NewLine;
                RegistryKeys.SetRegistryKey("nci", clientProfile.HCMAC);
            }
            else
            {
                clientProfile.HCMAC=RegistryKeys.GetRegistryKey("nci");
            }
            if (string.IsNullOrEmpty(RegistryKeys.GetRegistryKey("cnsdid")))
            {
                RegistryKeys.SetRegistryKey("cnsdid", clientProfile.NewSetdeviceid);
            }
            else
            {
                // When "cnsdid" already holds a value, only the current NewSetdeviceid is logged;
                // the stored value is not compared or reused.
                text = text+"SetDeviceID ====== "+clientProfile.NewSetdeviceid+Environment.NewLine;
            }
            text+="[ Login ]"+Environment.NewLine;
            var login = new Login(clientProfile.asusid.Trim(), clientProfile.password, clientProfile.NewSetdeviceid,
                clientProfile.devicename);
            text = text+"MD5MAC : "+clientProfile.MD5MAC+Environment.NewLine;
            text = text+"MD5MAC2 : "+clientProfile.MD5MAC2+Environment.NewLine;
            // Unlike Serverlogin, nothing is logged between the post and the empty check, so the
            // raw reply never reaches this log.
            response=postData(clientProfile.aaespweb+"/aae/login", login.ToString(), clientProfile);
            if (response=="")
            {
                text+="responseXML is NULL ,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    text = text+"cusid : "+xmlDocument.DocumentElement.SelectSingleNode("cusid").InnerText+Environment
                        .NewLine;
                    clientProfile.cusid=xmlDocument.DocumentElement.SelectSingleNode("cusid").InnerText;
                    text = text+"userticket : "+xmlDocument.DocumentElement.SelectSingleNode("userticket").InnerText+
                           Environment.NewLine;
                    clientProfile.userticket=xmlDocument.DocumentElement.SelectSingleNode("userticket").InnerText;
                    text = text+"deviceticket : "+xmlDocument.DocumentElement.SelectSingleNode("deviceticket")
                               .InnerText+Environment.NewLine;
                    clientProfile.deviceticket=xmlDocument.DocumentElement.SelectSingleNode("deviceticket").InnerText;
                    clientProfile.NewGetdeviceidClient=xmlDocument.DocumentElement.SelectSingleNode("deviceid")
                        .InnerText;
                    RegistryKeys.SetRegistryKey("cgdid", clientProfile.NewGetdeviceidClient);
                    // Both logins fill the same AAE_relayinfo, AAE_stuninfo and AAE_turninfo
                    // lists, so whichever login succeeded last decides their contents.
                    clientProfile.AAE_relayinfo.Clear();
                    foreach (XmlNode xmlNode in xmlDocument.SelectNodes("//relayinfo"))
                    {
                        clientProfile.AAE_relayinfo.Add(xmlNode.InnerText);
                        text = text+"relayinfo : "+xmlNode.InnerText+Environment.NewLine;
                    }
                    clientProfile.AAE_stuninfo.Clear();
                    foreach (XmlNode xmlNode2 in xmlDocument.SelectNodes("//stuninfo"))
                    {
                        clientProfile.AAE_stuninfo.Add(xmlNode2.InnerText);
                        text = text+"stuninfo : "+xmlNode2.InnerText+Environment.NewLine;
                    }
                    clientProfile.AAE_turninfo.Clear();
                    foreach (XmlNode xmlNode3 in xmlDocument.SelectNodes("//turninfo"))
                    {
                        clientProfile.AAE_turninfo.Add(xmlNode3.InnerText);
                        text = text+"turninfo : "+xmlNode3.InnerText+Environment.NewLine;
                    }
                }
                else
                {
                    text = text+"login Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+ex+Environment.NewLine;
            return text;
        }
    }

    // requestservicegateway
    public string requestservicegateway(ClientProfile clientProfile)
    {
        // Asks the service portal for the service gateway host and stores it as an https URL in
        // servicegw. requestToken, obtaintoken and listmerchandise post to that URL. requestToken
        // and obtaintoken call this method themselves when servicegw is empty and discard its log.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var requestServiceGatewayRequest = new RequestServiceGatewayRequest(clientProfile.asusid,
                clientProfile.MD5Pwd);
            text+="[ RequestServiceGatewayRequest ]"+Environment.NewLine;
            response=postData(clientProfile.serviceportal+"/member/requestservicegateway/",
                requestServiceGatewayRequest.ToString(), clientProfile);
            text = text+response+Environment.NewLine;
            if (string.IsNullOrEmpty(response))
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    text = text+"servicegateway : https://"+xmlDocument.DocumentElement.SelectSingleNode(
                        "servicegateway").InnerText;
                    clientProfile.servicegw="https://"+xmlDocument.DocumentElement.SelectSingleNode("servicegateway")
                        .InnerText;
                }
                else
                {
                    text = text+"RequestServiceGatewayRequest Fail , status ="+xmlDocument.DocumentElement
                        .SelectSingleNode("status")
                        .InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="RequestServiceGatewayRequest Fail";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            // Clearing servicegw on an exception makes the next requestToken or obtaintoken call
            // repeat the lookup. A non-zero status, by contrast, leaves servicegw as it was.
            clientProfile.servicegw="";
            clientProfile.errStateCode="-1";
            text = text+"  Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // getservicearea
    public string getservicearea(ClientProfile clientProfile)
    {
        // Asks aaespweb for the service area using the trimmed account id and the password. The
        // result goes into devicemanagerhost, which initattachablearea sends when it creates an
        // area; only status 0 touches that field.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var getServiceArea = new GetServiceArea(clientProfile.asusid.Trim(), clientProfile.password);
            text+="[ GetServiceArea ]"+Environment.NewLine;
            response=postData(clientProfile.aaespweb+"/aae/getservicearea", getServiceArea.ToString(), clientProfile);
            text = text+getServiceArea.ToString2()+Environment.NewLine;
            text = text+response+Environment.NewLine;
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    text = text+"servicearea : "+xmlDocument.DocumentElement.SelectSingleNode("servicearea").InnerText;
                    clientProfile.devicemanagerhost=xmlDocument.DocumentElement.SelectSingleNode("servicearea")
                        .InnerText;
                }
                else
                {
                    text = text+"GetServiceArea Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="GetServiceArea Fail";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"  Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // attachableareaheartbeat
    public string attachableareaheartbeat(ClientProfile clientProfile)
    {
        // Reports to the service portal for the area identified by deviceid, which
        // listattachablearea sets from areaguid. On status 0 it stores the returned
        // attachableareastate text; any other status leaves the previous state in place.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var attachableAreaheartBeat = new AttachableAreaheartBeat(clientProfile.asusid.Trim(), 
                clientProfile.MD5Pwd, clientProfile.deviceid);
            text+="[ AttachableAreaheartBeat ]"+Environment.NewLine;
            response=postData(clientProfile.serviceportal+"/member/attachableareaheartbeat/",
                attachableAreaheartBeat.ToString(), clientProfile);
            text = text+attachableAreaheartBeat.ToString2()+Environment.NewLine;
            text = text+response+Environment.NewLine;
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    text = text+"attachableareastate : "+xmlDocument.DocumentElement.SelectSingleNode(
                        "attachableareastate").InnerText;
                    clientProfile.attachableareastate=xmlDocument.DocumentElement.SelectSingleNode(
                        "attachableareastate").InnerText;
                }
                else
                {
                    text = text+"AttachableAreaheartBeat Fail , status ="+xmlDocument.DocumentElement
                        .SelectSingleNode("status")
                        .InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="AttachableAreaheartBeat Fail";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"  Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // initattachablearea
    public string initattachablearea(ClientProfile clientProfile)
    {
        // Creates an attachable area on the portal from devicemanagerhost (set by getservicearea),
        // the host id NewGetdeviceid (set by Serverlogin) and HomeServerName. Status 0 stores the
        // new attachableareaid. Status 501 gets its own fixed log line and leaves attachableareaid
        // unchanged while errStateCode becomes "501", so callers can tell it apart from other
        // failures.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var initattAchableArea = new InitattAchableArea(clientProfile.asusid.Trim(), clientProfile.MD5Pwd,
                clientProfile.devicemanagerhost, clientProfile.NewGetdeviceid, clientProfile.HomeServerName);
            text+="[ InitattAchableArea ]"+Environment.NewLine;
            response=postData(clientProfile.serviceportal+"/member/initattachablearea/", initattAchableArea.ToString(),
                clientProfile);
            text = text+initattAchableArea.ToString2()+Environment.NewLine;
            text = text+response+Environment.NewLine;
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    text+="註冊成功"+Environment.NewLine;
                    clientProfile.attachableareaid=xmlDocument.DocumentElement.SelectSingleNode("attachableareaid")
                        .InnerText;
                }
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="501")
                {
                    text+="InitattAchableArea Fail ,status = 501 已經註冊過"+Environment.NewLine;
                }
                else
                {
                    text = text+"InitattAchableArea Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode(
                        "status").InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="InitattAchableArea Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            text = text+"Fail"+ex+Environment.NewLine;
            clientProfile.errStateCode="-1";
            return text;
        }
    }

    // listattachablearea
    public string listattachablearea(ClientProfile clientProfile)
    {
        // Lists the account's attachable areas and loads area details into the profile:
        // devicename, accesscode, attachableareaid, deviceid, deviceidMD5, aaespweb and
        // NewGetdeviceidHost. laas is cleared first and then collects every area id with its
        // access code.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var listattAchableArea = new ListattAchableArea(clientProfile.asusid.Trim(), clientProfile.MD5Pwd);
            text+="[ ListattAchableArea ]"+Environment.NewLine;
            response=postData(clientProfile.serviceportal+"/member/listattachablearea/", listattAchableArea.ToString(),
                clientProfile);
            text = text+listattAchableArea.ToString2()+Environment.NewLine;
            text = text+response+Environment.NewLine;
            if (response=="")
            {
                text+="responseXML is NULL, Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    // The single-value fields are overwritten on each pass, so after the loop they
                    // describe the last attachablearea in document order. For example, with areas
                    // A then B, aaespweb and accesscode come from B while laas holds both. With no
                    // areas, laas ends empty and every other field keeps its previous value.
                    var xmlNodeList = xmlDocument.SelectNodes("//attachablearea");
                    clientProfile.laas.Clear();
                    for (var i = 0; i<xmlNodeList.Count; i++)
                    {
                        clientProfile.devicename=xmlNodeList[i].SelectSingleNode("attachableareaname").InnerText;
                        text = text+"attachableareaid = "+xmlNodeList[i].SelectSingleNode("attachableareaid")
                                   .InnerText+Environment.NewLine;
                        text = text+"accesscode = "+xmlNodeList[i].SelectSingleNode("accesscode")
                                   .InnerText+Environment.NewLine;
                        clientProfile.accesscode=xmlNodeList[i].SelectSingleNode("accesscode").InnerText;
                        clientProfile.laas.Add(xmlNodeList[i].SelectSingleNode("attachableareaid").InnerText,
                            xmlNodeList[i].SelectSingleNode("accesscode").InnerText);
                        clientProfile.attachableareaid=xmlNodeList[i].SelectSingleNode("attachableareaid").InnerText;
                        clientProfile.deviceid        =xmlNodeList[i].SelectSingleNode("areaguid").InnerText;
                        text = text+"areaguid = "+xmlNodeList[i].SelectSingleNode("areaguid")
                                   .InnerText+Environment.NewLine;
                        text = text+"deviceidMD5 = "+clientProfile
                                   .hashstring(xmlNodeList[i].SelectSingleNode("areaguid").InnerText).ToLower()+
                               Environment.NewLine;
                        // keepalive sends this lower-cased hashstring result of areaguid, while
                        // the raw areaguid stays in deviceid and NewGetdeviceidHost. The hash is
                        // computed twice, once for the log and once for the field.
                        clientProfile.deviceidMD5=clientProfile.hashstring(xmlNodeList[i].
                            SelectSingleNode("areaguid").InnerText).ToLower();
                        // Rewriting aaespweb redirects every later /aae/ call. postData also
                        // chooses AAEcookie by testing whether the URL contains aaespweb, so the
                        // cookie choice follows this value too.
                        clientProfile.aaespweb="https://"+xmlNodeList[i].SelectSingleNode("devicemanagerhost")
                            .InnerText;
                        clientProfile.NewGetdeviceidHost=xmlNodeList[i].SelectSingleNode("areaguid").InnerText;
                    }
                }
                else
                {
                    text = text+"ListattAchableArea Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode(
                        "status").InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="ListattAchableArea Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // resetattachablearea
    public string resetattachablearea(ClientProfile clientProfile)
    {
        // Resets the area named by attachableareaid, which listattachablearea or
        // initattachablearea set. Success and failure both log the status text, so only
        // errStateCode tells them apart for a caller.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var resetattAchableArea = new ResetattAchableArea(clientProfile.asusid.Trim(), clientProfile.MD5Pwd,
                clientProfile.attachableareaid);
            text+="[ ResetattAchableArea ]"+Environment.NewLine;
            response=postData(clientProfile.serviceportal+"/member/resetattachablearea/", resetattAchableArea.ToString(),
                clientProfile);
            text = text+resetattAchableArea+Environment.NewLine;
            text = text+response+Environment.NewLine;
            if (response=="")
            {
                text+="responseXML is NULL, Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    text = text+"ResetattAchableArea Success , status ="+xmlDocument.DocumentElement.SelectSingleNode(
                        "status").InnerText;
                }
                else
                {
                    text = text+"ResetattAchableArea Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode(
                        "status").InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="ResetattAchableArea Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // autoUpdate
    public string autoUpdate(ClientProfile clientProfile)
    {
        // Checks an update feed for the running build and, if the user agrees, downloads and
        // launches the installer. The version sent is the FileVersion of the executing assembly,
        // placed both in the AutoUpdate body and in the query string, where the id and version are
        // each wrapped in % signs.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var autoUpdate = new AutoUpdate(clientProfile.asusid.Trim(), FileVersionInfo
                .GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString());
            text+="[ autoupdate ]"+Environment.NewLine;
            var url = "http://update.homecloud.example/gus/homecloudserver/server/?id=%"+clientProfile.asusid.Trim()+
                      "%&v=%"+FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion
                          .ToString()+"%";
            response=postData(url, autoUpdate.ToString(), clientProfile);
            text = text+autoUpdate+Environment.NewLine;
            text = text+response+Environment.NewLine;
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument==null)
            {
                clientProfile.errStateCode="-1";
                text+="autoupdate GetServiceArea Fail";
                text+=Environment.NewLine;
                return text;
            }
            string link        = "";
            string version     = "";
            string description = "";
            var installerPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)+
                         "\\asushomecloud\\tempfilepath.exe";
            // The reply is read as rss, then channel, then every item, and only the last item's
            // link, guid and description survive the loop. A reply without an rss root makes
            // Item(0) null and throws into the catch. A channel with no items leaves link empty,
            // so no prompt appears.
            var xmlNodeList  = xmlDocument.SelectNodes("rss");
            var xmlNodeList2 = xmlNodeList.Item(0).SelectSingleNode("channel").SelectNodes("item");
            foreach (XmlNode xmlNode in xmlNodeList2)
            {
                link        = xmlNode.SelectSingleNode("link").InnerText.Trim();
                version     = xmlNode.SelectSingleNode("guid").InnerText.Trim();
                description = xmlNode.SelectSingleNode("description").InnerText.Trim();
            }
            if (link != "" && version != "")
            {
                // The prompt blocks the calling thread until it is answered, and DownloadFile is
                // synchronous, so the method returns only after the file is written and
                // Process.Start has launched it. The target path is fixed, so each download
                // overwrites the last one.
                if (MessageBox.Show(description, "new version", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    var webClient = new WebClient();
                    webClient.DownloadFile(link, installerPath);
                    Process.Start(installerPath);
                }
            }
            // On a completed check errStateCode is not written at all; only the empty-parse and
            // exception paths set it.
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"  Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // autoUpdateURL
    public string autoUpdateURL(ClientProfile clientProfile, ref string downloadVersion)
    {
        // Runs the same feed check as autoUpdate but shows no prompt and never writes
        // errStateCode. It returns the last item's link, an empty string when no link or version
        // was found, or "fail" after an exception. downloadVersion takes each item's guid in turn,
        // so it ends as the last item's value and stays untouched when there are no items.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            // A null asusid is replaced with an empty string so that the Trim call in the URL
            // below does not throw.
            if (string.IsNullOrEmpty(clientProfile.asusid))
            {
                clientProfile.asusid="";
            }
            var autoUpdate = new AutoUpdate(clientProfile.asusid, FileVersionInfo
                .GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString());
            text+="[ autoupdate ]"+Environment.NewLine;
            var url = "http://update.homecloud.example/gus/homecloudserver/server/?id=%"+clientProfile.asusid.Trim()+
                      "%&v=%"+FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion
                          .ToString()+"%";
            response=postData(url, autoUpdate.ToString(), clientProfile);
            text = text+autoUpdate+Environment.NewLine;
            text = text+response+Environment.NewLine;
            // An empty reply returns the log text collected so far, which is neither a link nor
            // one of the fixed return values.
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument == null) return "fail";
            string link        = "";
            string version     = "";
            string description = "";
            var installerPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)+
                         "\\asushomecloud\\tempfilepath.exe";
            var xmlNodeList  = xmlDocument.SelectNodes("rss");
            var xmlNodeList2 = xmlNodeList.Item(0).SelectSingleNode("channel").SelectNodes("item");
            foreach (XmlNode xmlNode in xmlNodeList2)
            {
                link        = xmlNode.SelectSingleNode("link").InnerText.Trim();
                version     = xmlNode.SelectSingleNode("guid").InnerText.Trim();
                downloadVersion = version;
                description = xmlNode.SelectSingleNode("description").InnerText.Trim();
            }
            if (link == "" || version == "") return "";
            return link;
        }
        catch (Exception)
        {
            return "fail";
        }
    }

    // listmerchandise
    public string listmerchandise(ClientProfile clientProfile)
    {
        // Lists purchased merchandise from servicegw using the token from requestToken or
        // obtaintoken. Unlike those two methods it does not look up the gateway itself. With an
        // empty servicegw the URL is relative, WebRequest.Create throws inside postData, and an
        // empty string comes back.
        var a = "";
        var response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var listMerchanDise = new ListMerchanDise(clientProfile.asusid.Trim(), clientProfile.token);
            a+="[ ListMerchanDise ]"+Environment.NewLine;
            response=postData(clientProfile.servicegw+"/member/listmerchandise/", listMerchanDise.ToString(), clientProfile);
            a = a+listMerchanDise.ToString2()+Environment.NewLine;
            a = a+response+Environment.NewLine;
            if (response=="")
            {
                a+="responseXML is NULL,  Fail"+Environment.NewLine;
                return a;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText == "0")
                {
                    // The // XPath finds merchandise elements anywhere in the reply. Entries of
                    // any other type are skipped, and endtime keeps its previous value when none
                    // match.
                    var xmlNodeList = xmlDocument.SelectNodes("//merchandise");
                    foreach (XmlNode xmlNode in xmlNodeList)
                    {
                        // If several entries match, the last one's endtime wins. An entry lacking
                        // type or endtime throws and sets errStateCode to -1, after earlier
                        // matches have already been stored.
                        if (xmlNode.SelectSingleNode("type").InnerText=="HomeCloud")
                        {
                            a = a+"endtime : "+xmlNode.SelectSingleNode("endtime").InnerText;
                            clientProfile.endtime=xmlNode.SelectSingleNode("endtime").InnerText;
                        }
                    }
                }
                else
                {
                    a += "ListMerchanDise Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
                }
                clientProfile.errStateCode = xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                a += "ListMerchanDise Fail";
            }
            a+=Environment.NewLine;
            return a;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            a = a+"  Fail "+ex+Environment.NewLine;
            return a;
        }
    }


    // requestToken
    public string requestToken(ClientProfile clientProfile)
    {
        // Requests a token from the service gateway with asusid, MD5Pwd and progkey, and stores it
        // in token for listmerchandise.
        var a = "";
        string response;
        try
        {
            var xmlDocument = new XmlDocument();
            a+="[ requestToken ]"+Environment.NewLine;
            // The gateway is looked up lazily, only when servicegw is empty. If that lookup fails,
            // servicegw stays empty and the post goes to a relative URL, so postData returns an
            // empty string. errStateCode then still holds the -1 or status written by
            // requestservicegateway.
            if (string.IsNullOrEmpty(clientProfile.servicegw))
            {
                requestservicegateway(clientProfile);
            }
            var acquireToken=new AcquireTokenRequest(clientProfile.asusid, clientProfile.MD5Pwd, clientProfile.progkey);
            response=postData(clientProfile.servicegw+"/member/requesttoken/", acquireToken.ToString(), clientProfile);
            a = a+acquireToken+Environment.NewLine;
            a = a+response+Environment.NewLine;
            if (string.IsNullOrEmpty(response))
            {
                a+="responseXML is NULL,  Fail"+Environment.NewLine;
                return a;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    a = a+"token : "+xmlDocument.DocumentElement.SelectSingleNode("token").InnerText;
                    clientProfile.token=xmlDocument.DocumentElement.SelectSingleNode("token").InnerText;
                }
                else
                {
                    a = a+"requestToken Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                a+="requestToken Fail";
            }
            a+=Environment.NewLine;
            return a;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            a = a+"  Fail "+ex+Environment.NewLine;
            return a;
        }
    }

    // obtaintoken
    public string obtaintoken(ClientProfile clientProfile)
    {
        // Exchanges the accesscode stored by listattachablearea for a token, fetching the gateway
        // first when servicegw is empty, as requestToken does. The request object is built before
        // that lookup because it reads only asusid and accesscode, which the lookup does not
        // change.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument  = new XmlDocument();
            var obtainToken = new ObtainToken(clientProfile.asusid.Trim(), clientProfile.accesscode);
            text+="[ ObtainToken ]"+Environment.NewLine;
            if (string.IsNullOrEmpty(clientProfile.servicegw))
            {
                requestservicegateway(clientProfile);
            }
            response=postData(clientProfile.servicegw+"/member/obtaintoken/", obtainToken.ToString(), clientProfile);
            text = text+obtainToken.ToString2()+Environment.NewLine;
            text = text+response+Environment.NewLine;
            if (string.IsNullOrEmpty(response))
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    text = text+"token : "+xmlDocument.DocumentElement.SelectSingleNode("token").InnerText;
                    clientProfile.token=xmlDocument.DocumentElement.SelectSingleNode("token").InnerText;
                }
                else
                {
                    text = text+"ObtainToken Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="ObtainToken Fail";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"  Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // queryexistence
    public string queryexistence(ClientProfile clientProfile)
    {
        // Checks whether inviteeuserid exists before an invitation. Unlike the other methods it
        // writes its own errStateCode values: "0" when the account exists and asusssostate is 1,
        // "1" when it exists with any other asusssostate, "3" when existence is not 1, "999" for a
        // general error, and the raw status otherwise. For example, status 0, existence 1 and
        // asusssostate 0 give "1".
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument  = new XmlDocument();
            var queryExistEnce = new QueryExistEnce(clientProfile.inviteeuserid.Trim());
            text+="[ QueryExistEnce ]"+Environment.NewLine;
            response=postData(clientProfile.serviceportal+"/member/queryexistence/", queryExistEnce.ToString(),
                clientProfile);
            if (response=="")
            {
                text+="responseXML is NULL ,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    // existence and asusssostate are read only on status 0. If either is missing,
                    // the exception sets errStateCode to -1.
                    if (xmlDocument.DocumentElement.SelectSingleNode("existence").InnerText=="1")
                    {
                        if (xmlDocument.DocumentElement.SelectSingleNode("asusssostate").InnerText=="1")
                        {
                            text+="Success"+Environment.NewLine;
                            clientProfile.errStateCode="0";
                        }
                        else
                        {
                            text+="Fail , 輸入帳號在ASUS未註冊"+Environment.NewLine;
                            clientProfile.errStateCode="1";
                        }
                    }
                    else
                    {
                        clientProfile.errStateCode="3";
                        text+="Fail , 不存在帳號"+Environment.NewLine;
                    }
                }
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="999")
                {
                    clientProfile.errStateCode="999";
                    text+="General Error ,  Fail"+Environment.NewLine;
                }
                else
                {
                    clientProfile.errStateCode = xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
                    text = text+"QueryExistEnce Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                }
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="QueryExistEnce Fail";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+ex+Environment.NewLine;
            return text;
        }
    }

    // wakeupdevice
    public string wakeupdevice(ClientProfile clientProfile)
    {
        // Asks aaespweb to wake the host device. The request pairs the client id
        // NewGetdeviceidClient (set by login) with the host id NewGetdeviceidHost (set by
        // listattachablearea), plus cusid and deviceticket from the login.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            text+="[ WakeUpDevice ]"+Environment.NewLine;
            var wakeUpDevice = new WakeUpDevice(clientProfile.cusid, clientProfile.NewGetdeviceidClient,
                clientProfile.deviceticket, clientProfile.NewGetdeviceidHost);
            response=postData(clientProfile.aaespweb+"/aae/wakeupdevice", wakeUpDevice.ToString(), clientProfile);
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    text+="WakeUpDevice Success"+Environment.NewLine;
                else
                {
                    text = text+"WakeUpDevice Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                               .InnerText+Environment.NewLine;
                    // errordesc is read only on failure. A failing reply that lacks it throws, and
                    // the catch replaces the server status in errStateCode with -1.
                    text = text+"errordesc ="+xmlDocument.DocumentElement.SelectSingleNode("errordesc")
                               .InnerText+Environment.NewLine;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="WakeUpDevice Fail";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode = "-1";
            text = text+ex+Environment.NewLine;
            return text;
        }
    }

    // wakeupdevice2
    public string wakeupdevice2(ClientProfile clientProfile, string cusid, string MD5MAC2, string deviceticket,
        string deviceidMD5)
    {
        // Sends the same wake request, but its four values come from the caller instead of the
        // profile. MD5MAC2 and deviceidMD5 fill the slots that wakeupdevice fills with the client
        // and host ids. The profile supplies only aaespweb and, through postData, the
        // authorization and cookie headers.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            text+="[ WakeUpDevice ]"+Environment.NewLine;
            var wakeUpDevice = new WakeUpDevice(cusid, MD5MAC2, deviceticket, deviceidMD5);
            response=postData(clientProfile.aaespweb+"/aae/wakeupdevice", wakeUpDevice.ToString(), clientProfile);
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    text+="WakeUpDevice Success"+Environment.NewLine;
                else
                {
                    text = text+"WakeUpDevice Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                               .InnerText+Environment.NewLine;
                    text = text+"errordesc ="+xmlDocument.DocumentElement.SelectSingleNode("errordesc")
                               .InnerText+Environment.NewLine;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="WakeUpDevice Fail";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+ex+Environment.NewLine;
            return text;
        }
    }

    // listprofile
    public string listprofile(ClientProfile clientProfile)
    {
        // isHostExist is cleared before any request, so an empty reply, a failure status and an
        // exception all leave it false.
        clientProfile.isHostExist=false;
        string text     = "";
        string hostText = "";
        string response = "";
        var clientCount = 0;
        try
        {
            var xmlDocument = new XmlDocument();
            // Lists every device profile under the account and splits them into host and clients.
            // A host entry is one whose deviceid equals NewGetdeviceid or NewGetdeviceidHost; its
            // details go into a separate block placed after all client entries, followed by the
            // client count. For example, three profiles with one match give two client blocks, the
            // host block, then Client Total : 2.
            var listProfile = new ListProfile(clientProfile.cusid, clientProfile.userticket,
                clientProfile.deviceticket);
            text+="[ ListProfile ]"+Environment.NewLine;
            response=postData(clientProfile.aaespweb+"/aae/listprofile", listProfile.ToString(), clientProfile);
            text = text+listProfile+Environment.NewLine;
            text = text+response+Environment.NewLine;
            if (response=="")
            {
                text+="responseXML is NULL, Fail,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            var isHost = false;
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    foreach (XmlNode xmlNode in xmlDocument.SelectNodes("//profile"))
                    {
                        if (xmlNode.SelectSingleNode("deviceid").InnerText==clientProfile.NewGetdeviceid ||
                            xmlNode.SelectSingleNode("deviceid").InnerText==clientProfile.NewGetdeviceidHost)
                        {
                            isHost=true;
                            hostText+="-- Home Cloud Host --"+Environment.NewLine;
                            hostText = hostText+"devicename : "+xmlNode.SelectSingleNode("devicename").InnerText+
                                       Environment.NewLine;
                            hostText = hostText+"deviceid : "+xmlNode.SelectSingleNode("deviceid").InnerText+
                                       Environment.NewLine;
                            hostText = hostText+"deviceip : "+xmlNode.SelectSingleNode("deviceip").InnerText+
                                       Environment.NewLine;
                            hostText = hostText+"devicestatus : "+xmlNode.SelectSingleNode("devicestatus").InnerText+
                                       Environment.NewLine;
                            hostText = hostText+"devicenat : "+xmlNode.SelectSingleNode("devicenat").InnerText+
                                       Environment.NewLine;
                            hostText = hostText+"devicedesc : "+xmlNode.SelectSingleNode("devicedesc").InnerText+
                                       Environment.NewLine;
                            // devicedesctype is reset and then set by case-sensitive substring
                            // tests, realtek first and intel second. A description containing both
                            // ends as intel, and one spelled Realtek in capitals matches neither.
                            var devicedesc = xmlNode.SelectSingleNode("devicedesc").InnerText;
                            if (!string.IsNullOrEmpty(devicedesc))
                            {
                                clientProfile.devicedesctype="";
                                if (devicedesc.Contains("realtek"))
                                {
                                    clientProfile.devicedesctype="realtek";
                                }
                                if (devicedesc.Contains("intel"))
                                {
                                    clientProfile.devicedesctype="intel";
                                }
                            }
                            else
                            {
                                clientProfile.devicedesctype="";
                            }
                        }
                        else
                        {
                            isHost=false;
                            text+="-- Home Cloud Client --"+Environment.NewLine;
                            clientCount++;
                            text = text+"devicename : "+xmlNode.SelectSingleNode("devicename").InnerText+
                                   Environment.NewLine;
                            text = text+"deviceid : "+xmlNode.SelectSingleNode("deviceid").InnerText+
                                   Environment.NewLine;
                            text = text+"devicenat : "+xmlNode.SelectSingleNode("devicenat").InnerText+
                                   Environment.NewLine;
                            text = text+"deviceip : "+xmlNode.SelectSingleNode("deviceip").InnerText+
                                   Environment.NewLine;
                            text = text+"devicestatus : "+xmlNode.SelectSingleNode("devicestatus").InnerText+
                                   Environment.NewLine;
                        }
                        // isHost is assigned in both branches for each profile, so this block runs
                        // only for host entries. With more than one host match, devicestatus ends
                        // as the last match's value.
                        if (isHost)
                        {
                            clientProfile.isHostExist=true;
                            clientProfile.devicestatus=xmlNode.SelectSingleNode("devicestatus").InnerText;
                        }
                        text+=Environment.NewLine;
                    }
                }
                else
                {
                    text = text+"listprofile Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode("status")
                        .InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="listprofile Fail";
            }
            // These trailing lines are also added on the failure-status path, so a rejected
            // request still ends with an empty host block and Client Total : 0.
            text+=Environment.NewLine;
            text = text+hostText+Environment.NewLine+Environment.NewLine;
            text = text+"Client Total : "+clientCount+Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // listattachablemember
    public string listattachablemember(ClientProfile clientProfile)
    {
        // Lists the members of the area on localgetway using the accesscode from
        // listattachablearea. Members and usedspace are cleared together and filled in the same
        // loop, so index i in one list belongs to index i in the other.
        var text = "";
        string response;
        try
        {
            var xmlDocument  = new XmlDocument();
            var listattachableMember = new ListattachableMember(clientProfile.asusid.Trim(), clientProfile.accesscode);
            text+="[ ListattachableMember ]"+Environment.NewLine;
            response=postData(clientProfile.localgetway+"/member/listattachablemember/", listattachableMember.ToString(),
                clientProfile);
            text = text+listattachableMember.ToString()+Environment.NewLine;
            if (string.IsNullOrEmpty(response))
            {
                text+="responseXML is NULL, Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            text = text+response+Environment.NewLine;
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText == "0")
                {
                    clientProfile.Members.Clear();
                    clientProfile.usedspace.Clear();
                    var xmlNodeList = xmlDocument.SelectNodes("//member");
                    foreach (XmlNode xmlNode in xmlNodeList)
                    {
                        var member = xmlNode.SelectSingleNode("userid").InnerText;
                        clientProfile.Members.Add(member);
                        text = text+"member : "+member+Environment.NewLine;
                        var usedSpace = xmlNode.SelectSingleNode("usedspace").InnerText;
                        clientProfile.usedspace.Add(usedSpace);
                        text = text+"usedspace : "+usedSpace+Environment.NewLine;
                    }
                    // A missing isexpired element throws after both lists are filled, which sets
                    // errStateCode to -1. An empty isexpired element leaves isexpire at its
                    // previous value.
                    if (!string.IsNullOrEmpty(xmlDocument.DocumentElement.SelectSingleNode("isexpired").InnerText))
                    {
                        text = text+"isexpired ="+xmlDocument.DocumentElement.SelectSingleNode("isexpired")
                            .InnerText;
                        clientProfile.isexpire=xmlDocument.DocumentElement.SelectSingleNode("isexpired").InnerText
                            .Trim();
                    }
                    text = text+"ListattachableMember Success , status ="+xmlDocument.DocumentElement.SelectSingleNode(
                        "status").InnerText;
                }
                else
                {
                    text = text+"ListattachableMember Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode(
                        "status").InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="ListattachableMember Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // deleteattachableareamember
    public string deleteattachableareamember(ClientProfile clientProfile)
    {
        // Removes delmember from the area attachableareaid. On status 0 a modal message box opens
        // from inside this method, so the call blocks until the user closes it; no box appears on
        // failure.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument = new XmlDocument();
            var deleteattachableareaMembe = new DeleteattachableareaMembe(clientProfile.asusid.Trim(), clientProfile.MD5Pwd, 
                clientProfile.attachableareaid, clientProfile.delmember);
            text+="[ DeleteattachableareaMembe ]"+Environment.NewLine;
            response=postData(clientProfile.serviceportal+"/member/deleteattachableareamember/",
                deleteattachableareaMembe.ToString(), clientProfile);
            text = text+deleteattachableareaMembe.ToString()+Environment.NewLine;
            if (string.IsNullOrEmpty(response))
            {
                text+="responseXML is NULL, Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            text = text+response+Environment.NewLine;
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                {
                    text = text+"DeleteattachableareaMembe Success , status ="+xmlDocument.DocumentElement
                               .SelectSingleNode("status")
                               .InnerText;
                    MessageBox.Show("Delete the member successfully");
                }
                else
                {
                    text = text+"DeleteattachableareaMembe Fail , status ="+xmlDocument.DocumentElement
                               .SelectSingleNode("status")
                               .InnerText;
                }
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                text+="DeleteattachableareaMembe Fail"+Environment.NewLine;
                clientProfile.errStateCode="-1";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+"Fail "+ex+Environment.NewLine;
            return text;
        }
    }

    // invitetoattachablearea
    public string invitetoattachablearea(ClientProfile clientProfile)
    {
        // Invites inviteeuserid into attachableareaid; queryexistence can check the account first.
        // The portal's codes differ from the /aae/ ones: here 2 marks an authentication failure.
        // Status 501 is logged as Success, yet errStateCode receives "501", so a caller testing
        // for "0" treats it separately.
        string text  = "";
        string response = "";
        try
        {
            var xmlDocument            = new XmlDocument();
            text                      +="[ InviteToAttachableArea ]"+Environment.NewLine;
            var inviteToAttachableArea = new InviteToAttachableArea(clientProfile.asusid.Trim(), 
                clientProfile.MD5Pwd, clientProfile.attachableareaid, clientProfile.inviteeuserid);
            response=postData(clientProfile.serviceportal+"/member/invitetoattachablearea/",
                inviteToAttachableArea.ToString(), clientProfile);
            text = text+inviteToAttachableArea.ToString2()+Environment.NewLine;
            if (response=="")
            {
                text+="responseXML is NULL,  Fail"+Environment.NewLine;
                return text;
            }
            xmlDocument.LoadXml(response);
            if (xmlDocument!=null)
            {
                if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="0")
                    text+="Success"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="2")
                    text+="Authentication Fail"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="5")
                    text+="Authorization Fail"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="255")
                    text+="The input is illegal"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="249")
                    text+="The account is not existed"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="260")
                    text+="The attachable area ID is not existed"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="501")
                    text+="Success"+Environment.NewLine;
                else if (xmlDocument.DocumentElement.SelectSingleNode("status").InnerText=="999")
                    text+="General Error"+Environment.NewLine;
                else
                    text = text+"InviteToAttachableArea Fail , status ="+xmlDocument.DocumentElement.SelectSingleNode(
                        "status").InnerText;
                clientProfile.errStateCode=xmlDocument.DocumentElement.SelectSingleNode("status").InnerText;
            }
            else
            {
                clientProfile.errStateCode="-1";
                text+="InviteToAttachableArea Fail";
            }
            text+=Environment.NewLine;
            return text;
        }
        catch (Exception ex)
        {
            clientProfile.errStateCode="-1";
            text = text+ex+Environment.NewLine;
            return text;
        }
    }

    // postData
    private static string postData(string rUrl, string dataStr, ClientProfile clientProfile)
    {
        // Posts dataStr as UTF-8 to rUrl and returns the whole reply body as text. It returns an
        // empty string when anything throws: a bad URL, a connection error, or an HTTP error
        // status, which GetResponse raises as a WebException. Callers treat an empty result as a
        // transport failure, and a reply with an empty body looks the same.
        var response    = "";
        WebRequest webRequest;
        UTF8Encoding utf8Encoding;
        Stream      stream;
        byte[]      bytes;
        WebResponse webResponse = null;
        StreamReader sr;
        char[] buffer;
        int count;
        string result;
        try
        {
            webRequest = WebRequest.Create(rUrl);
            webRequest.Method = "POST";
            // Authorization always comes from clientProfile.authorization. The cookie is AAEcookie
            // when the URL contains aaespweb and cookie otherwise, so /aae/ calls and portal or
            // gateway calls carry different session cookies.
            webRequest.Headers.Add("Authorization", clientProfile.authorization);
            if (rUrl.Contains(clientProfile.aaespweb))
            {
                webRequest.Headers.Add("Cookie", clientProfile.AAEcookie);
            }
            else
            {
                webRequest.Headers.Add("Cookie", clientProfile.cookie);
            }
            utf8Encoding = new UTF8Encoding();
            // A null, empty or whitespace-only body is not written at all and ContentLength stays
            // unset, so such a POST goes out with no body.
            if (dataStr != null && dataStr.Trim().Length > 0)
            {
                bytes = utf8Encoding.GetBytes(dataStr);
                webRequest.ContentLength = bytes.Length;
                using (stream = webRequest.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            webResponse = webRequest.GetResponse();
            sr = new StreamReader(webResponse.GetResponseStream(), utf8Encoding);
            // Each Read returns at most 256 chars, and the loop ends when Read returns 0 at the
            // end of the stream. For example, a 600-char reply might arrive as 256, 256 and 88
            // chars.
            buffer = new char[257];
            count = sr.Read(buffer, 0, 256);
            while (count > 0)
            {
                response += new string(buffer, 0, count);
                count = sr.Read(buffer, 0, 256);
            }
            webResponse.Close();
            result = response;
        }
        catch (Exception)
        {
            // Every exception is swallowed here, so callers never see its text in their log; they
            // get only the empty string.
            result = "";
        }
        finally
        {
            // also when reading the answer throws
            if (webResponse != null) webResponse.Close();
        }
        return result;
    }
}
}
