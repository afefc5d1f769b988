/*
 * Builds message text by reading string templates from the project's generated resource class and,
 * where a method takes arguments, filling the template's numbered placeholders with
 * StringBuilder.AppendFormat. Every method is static and stands alone, with no shared state, so
 * calls can come in any order. Methods without parameters return the resource entry unchanged, so
 * braces in those entries come back literally, while any entry passed to AppendFormat must double
 * its literal braces or formatting throws FormatException. Some methods choose between two
 * templates from a bool or a blank URL, and the error formatters add a per-code description looked
 * up by a composed key, falling back to unknown(true).
 */
using System;
using System.Text;

namespace MideNex
{
    public static class K2Translate
    {
        /// <summary>
        /// Fills {0} with database and {1} with server; AppendFormat writes a null argument as
        /// empty text, and a template that refers to {2} or higher throws FormatException because
        /// only two values are supplied.
        /// </summary>
        public static string noSQLConnection(string database, string server)
        {
            // The capacity of 50 is only the starting buffer size; the builder grows if the
            // formatted text is longer, so the number never truncates a message.
            StringBuilder sb = new StringBuilder(50);
            sb.AppendFormat(
                Properties.Resources.noSQLConnection,
                database, server);
            return sb.ToString();
        }
        /// <summary>
        /// seconds fills {0} and firstseconds fills {1}; both are formatted with the current
        /// culture and no format specifier unless the template adds one, so 90 prints as 90.
        /// </summary>
        public static string timerSeconds(int seconds, int firstseconds)
        {
            StringBuilder sb = new StringBuilder(50);
            sb.AppendFormat(Properties.Resources.timerSeconds,seconds, firstseconds);
            return sb.ToString();
        }
        /// <summary>
        /// Same shape as timerSeconds, but the template gets minutes as {0} with firstseconds still
        /// as {1}.
        /// </summary>
        public static string timerMinutesSeconds(int minutes, int firstseconds)
        {
            StringBuilder sb = new StringBuilder(50);
            sb.AppendFormat(Properties.Resources.timerMinutesSeconds,minutes, firstseconds);
            return sb.ToString();
        }
        /// <summary>
        /// Returned verbatim from the resources, with no formatting step, so placeholders or braces
        /// in this entry would reach the caller as written.
        /// </summary>
        public static string onServiceTick()
        {
            return Properties.Resources.onServiceTick;
        }
        /// <summary>
        /// NextRun is passed as a DateTime rather than pre-converted text, so a format specifier in
        /// the template such as {0:HH:mm} is applied; without one the current culture's general
        /// date and time pattern is used.
        /// </summary>
        public static string nextServiceTick(DateTime NextRun)
        {
            StringBuilder sb = new StringBuilder(50);
            sb.AppendFormat(Properties.Resources.nextServiceTick, NextRun);
            return sb.ToString();
        }
        public static string serviceTick()
        {
            return Properties.Resources.serviceTick;
        }
        public static string checkServicesTick()
        {
            return Properties.Resources.checkServicesTick;
        }
        /// <summary>
        /// Mirrors timerSeconds with its own template: seconds as {0}, firstseconds as {1}.
        /// </summary>
        public static string localConfigTimerSeconds(int seconds, int firstseconds)
        {
            StringBuilder sb = new StringBuilder(50);
            sb.AppendFormat(Properties.Resources.localConfigTimerSeconds,seconds, firstseconds);
            return sb.ToString();
        }
        public static string onLocalConfigTick()
        {
            return Properties.Resources.onLocalConfigTick;
        }
        /// <summary>
        /// Like nextServiceTick, NextRun stays a DateTime so the template's own format specifier
        /// controls how the date prints.
        /// </summary>
        public static string nextLocalConfigTick(DateTime NextRun)
        {
            StringBuilder sb = new StringBuilder(50);
            sb.AppendFormat(Properties.Resources.nextLocalConfigTick, NextRun);
            return sb.ToString();
        }
        public static string localConfigTick()
        {
            return Properties.Resources.localConfigTick;
        }
        public static string userInfoChanged()
        {
            return Properties.Resources.userInfoChanged;
        }
        /// <summary>
        /// Produces a multi-line block: the formatted template with ServiceName as {0}, a line
        /// break, then one line per flag. With ServiceName "X" and flags true, false, true the tail
        /// reads CanShutdown:True, CanHandlePowerEvent: False and CanHandleSessionChangeEvent:
        /// True, each followed by a newline.
        /// </summary>
        public static string svcStarting(string ServiceName,bool CanShutdown,bool CanHandlePowerEvent,bool CanHandleSessionChangeEvent)
        {
            // Larger starting capacity than the single-line messages because three labelled lines
            // are appended after the template.
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.svcStarting, ServiceName);
            // Without this break the first flag line would run straight on from the template text,
            // since AppendFormat adds no newline of its own.
            sb.AppendLine();
            // Boolean ToString yields True or False, so these three labels and values are always
            // in English whatever culture the template comes from.
            sb.AppendLine("CanShutdown:"+CanShutdown.ToString());
            sb.AppendLine("CanHandlePowerEvent: " + CanHandlePowerEvent.ToString());
            sb.AppendLine("CanHandleSessionChangeEvent: " + CanHandleSessionChangeEvent.ToString());
            // The result ends with a newline because the last step is AppendLine.
            return sb.ToString();
        }
        /// <summary>
        /// ServiceName fills {0}; svcPausing and svcResuming below follow the same pattern with
        /// their own entries.
        /// </summary>
        public static string svcStopping(string ServiceName)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.svcStopping, ServiceName);
            return sb.ToString();
        }
        public static string svcPausing(string ServiceName)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.svcPausing, ServiceName);
            return sb.ToString();
        }
        public static string svcResuming(string ServiceName)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.svcResuming, ServiceName);
            return sb.ToString();
        }
        /// <summary>
        /// Chooses between two resource entries by bMale. The formatters below that need a fallback
        /// always pass true, so they get the unknown_M entry.
        /// </summary>
        public static string unknown(bool bMale)
        {
            return bMale
                ? Properties.Resources.unknown_M
                : Properties.Resources.unknown_F;
        }
        /// <summary>
        /// Folder fills {0}. The configuration-file messages from here through cfgNotVerified each
        /// take a single value as {0} and differ only in the resource entry used.
        /// </summary>
        public static string noCfgFileFound(string Folder)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.noCfgFileFound,
                Folder);
            return sb.ToString();
        }
        /// <summary>
        /// File fills {0}; a null File prints as empty text rather than throwing.
        /// </summary>
        public static string invalidHashCfgFile(string File)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.invalidHashCfgFile,
                File);
            return sb.ToString();
        }
        public static string noHashCfgFile(string File)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.noHashCfgFile,
                File);
            return sb.ToString();
        }
        public static string invalidCfgFile(string File)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.invalidCfgFile,
                File);
            return sb.ToString();
        }
        /// <summary>
        /// Same single-placeholder pattern, with File as {0}.
        /// </summary>
        public static string notToBeCheckedCfgFile(string File)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.notToBeCheckedCfgFile,
                File);
            return sb.ToString();
        }
        public static string badCfgFilePath(string File)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.badCfgFilePath,
                File);
            return sb.ToString();
        }
        public static string noIDsCfgFile(string File)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.noIDsCfgFile,
                File);
            return sb.ToString();
        }
        /// <summary>
        /// cfgToBeChecked, cfgVerified and cfgNotVerified share the single-placeholder shape with
        /// File as {0}.
        /// </summary>
        public static string cfgToBeChecked(string File)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.cfgToBeChecked,
                File);
            return sb.ToString();
        }
        public static string cfgVerified(string File)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.cfgVerified,
                File);
            return sb.ToString();
        }
        public static string cfgNotVerified(string File)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(
                Properties.Resources.cfgNotVerified,
                File);
            return sb.ToString();
        }
        /// <summary>
        /// APIName fills {0}; apiNotAllowed below uses the same shape.
        /// </summary>
        public static string apiAllowed(string APIName)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.apiAllowed, APIName);
            return sb.ToString();
        }
        public static string apiNotAllowed(string APIName)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.apiNotAllowed, APIName);
            return sb.ToString();
        }
        /// <summary>
        /// APIName fills {0} and StatusCode {1}; the status arrives already as text, so any numeric
        /// format specifier in the template has no effect on it.
        /// </summary>
        public static string apiFailed(string APIName,string StatusCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.apiFailed, APIName,StatusCode);
            return sb.ToString();
        }
        /// <summary>
        /// Three placeholders in order: APIName {0}, Namespace {1}, StatusCode {2}.
        /// </summary>
        public static string apiNSFailed(string APIName, string Namespace, string StatusCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.apiNSFailed, APIName, Namespace,StatusCode);
            return sb.ToString();
        }
        /// <summary>
        /// TaskName fills {0}; taskFailed uses the same shape with its own entry.
        /// </summary>
        public static string taskCancelled(string TaskName)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.taskCancelled, TaskName);
            return sb.ToString();
        }
        public static string taskFailed(string TaskName)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.taskFailed, TaskName);
            return sb.ToString();
        }
        public static string loggedIn()
        {
            return Properties.Resources.loggedIn;
        }
        /// <summary>
        /// The template receives User as {0} and Url as {1}, the reverse of the parameter order,
        /// then Result as {2} and the message text as {3}.
        /// </summary>
        public static string amError(string Url, string User, int Result, string Message)
        {
            StringBuilder sb = new StringBuilder(200);
            string msg = Properties.Resources.amError;
            // A null, empty or whitespace-only Message is replaced by unknown(true), so {3} is
            // never blank; any other Message is used as given.
            sb.AppendFormat(msg, User, Url, Result,
                string.IsNullOrWhiteSpace(Message)
                ? unknown(true)
                : Message);
            return sb.ToString();
        }
        /// <summary>
        /// Unlike amError, the description comes from a resource whose key is derived from Result;
        /// the arguments go to the template as User {0}, Url {1}, Result {2}, description {3}.
        /// </summary>
        public static string lmError(string Url, string User, int Result)
        {
            StringBuilder sb = new StringBuilder(200);
            // The key is lmError_ plus Result in decimal, so Result 5 looks up lmError_5 and
            // Result -1 looks up lmError_-1. GetString returns null when no entry has that key,
            // and that null is handled below.
            string msg2 = Properties.Resources.ResourceManager.GetString("lmError_" + Result.ToString());
            string msg = Properties.Resources.lmError;
            // A missing or whitespace-only description becomes unknown(true), so a result code
            // with no dedicated entry still produces a complete message.
            sb.AppendFormat(msg, User, Url, Result,
                string.IsNullOrWhiteSpace(msg2)
                ? unknown(true)
                : msg2);
            return sb.ToString();
        }
        public static string loggedOut()
        {
            return Properties.Resources.loggedOut;
        }
        public static string lmInvalidToken()
        {
            return Properties.Resources.lmInvalidToken;
        }
        /// <summary>
        /// Message fills {0}, replaced by unknown(true) when it is null, empty or whitespace.
        /// </summary>
        public static string amInvalidToken(string Message)
        {
            StringBuilder sb = new StringBuilder(200);
            string msg = Properties.Resources.amInvalidToken;
            sb.AppendFormat(msg,
                string.IsNullOrWhiteSpace(Message)
                ? unknown(true)
                : Message);
            return sb.ToString();
        }
        /// <summary>
        /// User fills {0}.
        /// </summary>
        public static string noMagoPassword(string User)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.noMagoPassword, User);
            return sb.ToString();
        }
        /// <summary>
        /// Url fills {0}; tbservicesNotAlive and lockmanagerNotAlive below share this shape.
        /// </summary>
        public static string loginmanagerNotAlive(string Url)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.loginmanagerNotAlive, Url);
            return sb.ToString();
        }
        /// <summary>
        /// App fills {0}, Mod {1} and Url {2}.
        /// </summary>
        public static string moduleNotActive(string App, string Mod, string Url)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.moduleNotActive, App, Mod, Url);
            return sb.ToString();
        }
        /// <summary>
        /// Port is boxed as an int, so a plain {0} prints digits with no group separators, for
        /// example 10000.
        /// </summary>
        public static string tbCreated(int Port)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.tbCreated, Port);
            return sb.ToString();
        }
        /// <summary>
        /// Same lookup scheme as lmError but with the tbError_ key prefix and no user: Result 3
        /// reads tbError_3. The template gets Url {0}, Result {1}, description {2}.
        /// </summary>
        public static string tbError(string Url, int Result)
        {
            StringBuilder sb = new StringBuilder(200);
            string msg2 = Properties.Resources.ResourceManager.GetString("tbError_" + Result.ToString());
            string msg = Properties.Resources.tbError;
            // A missing entry for the code falls back to unknown(true), as in lmError.
            sb.AppendFormat(msg, Url, Result, string.IsNullOrWhiteSpace(msg2)
                ? unknown(true)
                : msg2);
            return sb.ToString();
        }
        public static string tbClosed()
        {
            return Properties.Resources.tbClosed;
        }
        public static string tbInvalidToken()
        {
            return Properties.Resources.tbInvalidToken;
        }
        public static string tbservicesNotAlive(string Url)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.tbservicesNotAlive, Url);
            return sb.ToString();
        }
        /// <summary>
        /// Address fills {0}.
        /// </summary>
        public static string lockedObject(string Address)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.lockedObject, Address);
            return sb.ToString();
        }
        public static string lockmanagerNotAlive(string Url)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.lockmanagerNotAlive, Url);
            return sb.ToString();
        }
        /// <summary>
        /// Picks between two templates: with a null, empty or whitespace Url the lockFailed entry
        /// gets LockKey {0} and DBName {1}; otherwise lockFailedOn also gets Url as {2}. For Url ""
        /// the first branch runs and no {2} is supplied.
        /// </summary>
        public static string lockFailed(string LockKey, string DBName, string Url)
        {
            StringBuilder sb = new StringBuilder(100);
            // The blank check matters because only the On variant of the template has a third
            // value to fill; sending the shorter argument list to that template would throw
            // FormatException if it uses {2}.
            if (string.IsNullOrWhiteSpace(Url))
            {
                sb.AppendFormat(Properties.Resources.lockFailed, LockKey, DBName);
            }
            else
            {
                sb.AppendFormat(Properties.Resources.lockFailedOn, LockKey, DBName, Url);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same two-template choice as lockFailed, using objectLockedByMe or objectLockedByMeOn
        /// depending on whether Url is blank.
        /// </summary>
        public static string objectLockedByMe(string LockKey, string DBName, string Url)
        {
            StringBuilder sb = new StringBuilder(100);
            if (string.IsNullOrWhiteSpace(Url))
            {
                sb.AppendFormat(Properties.Resources.objectLockedByMe, LockKey, DBName);
            }
            else
            {
                sb.AppendFormat(Properties.Resources.objectLockedByMeOn, LockKey, DBName, Url);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same two-template choice, using objectLockedByOther or objectLockedByOtherOn.
        /// </summary>
        public static string objectLockedByOther(string LockKey, string DBName, string Url)
        {
            StringBuilder sb = new StringBuilder(100);
            if (string.IsNullOrWhiteSpace(Url))
            {
                sb.AppendFormat(Properties.Resources.objectLockedByOther, LockKey, DBName);
            }
            else
            {
                sb.AppendFormat(Properties.Resources.objectLockedByOtherOn, LockKey, DBName, Url);
            }
            return sb.ToString();
        }
        /// <summary>
        /// From here the parameterless methods return their resource entry as stored; only the ones
        /// with parameters run through AppendFormat.
        /// </summary>
        public static string noPrivateKey()
        {
            return Properties.Resources.noPrivateKey;
        }
        public static string noRequestBody()
        {
            return Properties.Resources.noRequestBody;
        }
        public static string noActivationInfo()
        {
            return Properties.Resources.noActivationInfo;
        }
        public static string noKey()
        {
            return Properties.Resources.noKey;
        }
        public static string badSMno()
        {
            return Properties.Resources.badSMno;
        }
        /// <summary>
        /// The first argument fills {0} and the second {1}; the two-value messages that follow
        /// (badDBMS, badServerIP, badActivationSession, badDistributor, badReseller, badCustomer,
        /// badServerIPserial) keep that order.
        /// </summary>
        public static string badProducer(string reqProducer, string currProducer)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badProducer, reqProducer, currProducer);
            return sb.ToString();
        }
        public static string noProducer()
        {
            return Properties.Resources.noProducer;
        }
        /// <summary>
        /// Producer fills {0}.
        /// </summary>
        public static string noProducerDescription(string Producer)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.noProducerDescription, Producer);
            return sb.ToString();
        }
        public static string noProduct()
        {
            return Properties.Resources.noProduct;
        }
        /// <summary>
        /// Product fills {0}; noProductVersion uses the same shape.
        /// </summary>
        public static string noProductDescription(string Product)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.noProductDescription, Product);
            return sb.ToString();
        }
        public static string noProductVersion(string Product)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.noProductVersion, Product);
            return sb.ToString();
        }
        public static string badDBMS(string reqDBMS, string currDBMS)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badDBMS, reqDBMS, currDBMS);
            return sb.ToString();
        }
        public static string badServerIP(string reqServerIP, string currServerIP)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badServerIP, reqServerIP, currServerIP);
            return sb.ToString();
        }
        public static string badActivationSession(string reqActivationSession, string currActivationSession)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badActivationSession, reqActivationSession, currActivationSession);
            return sb.ToString();
        }
        /// <summary>
        /// MasterProduct fills {0}, then the two serial-number strings as {1} and {2}, in parameter
        /// order.
        /// </summary>
        public static string badMasterProductServerSN(string MasterProduct, string reqMasterProductServerSN, string currMasterProductServerSN)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badMasterProductServerSN, MasterProduct, reqMasterProductServerSN, currMasterProductServerSN);
            return sb.ToString();
        }
        /// <summary>
        /// Same three-value order as badMasterProductServerSN: MasterProduct, then the req value,
        /// then the curr value.
        /// </summary>
        public static string badMasterProductVersion(string MasterProduct, string reqMasterProductVersion, string currMasterProductVersion)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badMasterProductVersion, MasterProduct, reqMasterProductVersion, currMasterProductVersion);
            return sb.ToString();
        }
        /// <summary>
        /// MASalesModule fills {0}; noSMdescription uses the same shape.
        /// </summary>
        public static string noSMcode(string MASalesModule)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.noSMcode, MASalesModule);
            return sb.ToString();
        }
        public static string noSMdescription(string MASalesModule)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.noSMdescription, MASalesModule);
            return sb.ToString();
        }
        /// <summary>
        /// ProductCode fills {0} and ProductDescription {1}.
        /// </summary>
        public static string NFSmix(string ProductCode, string ProductDescription)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.NFSmix, ProductCode, ProductDescription);
            return sb.ToString();
        }
        /// <summary>
        /// Four values in parameter order: Producer_Code {0}, Producer_Description {1},
        /// SalesModule_Code {2}, SalesModule_Description {3}.
        /// </summary>
        public static string noSerialNo(string Producer_Code, string Producer_Description,
            string SalesModule_Code, string SalesModule_Description)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.noSerialNo,
                Producer_Code, Producer_Description, SalesModule_Code, SalesModule_Description);
            return sb.ToString();
        }
        public static string noSerial()
        {
            return Properties.Resources.noSerial;
        }
        public static string noCustomer()
        {
            return Properties.Resources.noCustomer;
        }
        public static string badDistributor(string reqDistributor, string currDistributor)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badDistributor, reqDistributor, currDistributor);
            return sb.ToString();
        }
        public static string badReseller(string reqReseller, string currReseller)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badReseller, reqReseller, currReseller);
            return sb.ToString();
        }
        public static string badCustomer(string reqCustomer, string currCustomer)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badCustomer, reqCustomer, currCustomer);
            return sb.ToString();
        }
        public static string notactivatedSerial()
        {
            return Properties.Resources.notactivatedSerial;
        }
        public static string badServerIPserial(string serialServerIP, string currServerIP)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badServerIPserial, serialServerIP, currServerIP);
            return sb.ToString();
        }
        /// <summary>
        /// MasterProduct {0}, serialMasterProductServerSN {1}, currMasterProductServerSN {2}.
        /// </summary>
        public static string badMasterProductServerSNserial(string MasterProduct,
            string serialMasterProductServerSN, string currMasterProductServerSN)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badMasterProductServerSNserial,
                MasterProduct, serialMasterProductServerSN, currMasterProductServerSN);
            return sb.ToString();
        }
        /// <summary>
        /// Both dates stay DateTime values, so the template decides whether a date-only or full
        /// format is used; with no specifier both print in the current culture's general pattern.
        /// </summary>
        public static string badVersionRelease(DateTime MaxVersion, DateTime ProductVersionRelease)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.badVersionRelease, MaxVersion, ProductVersionRelease);
            return sb.ToString();
        }
        public static string newActivation()
        {
            return Properties.Resources.newActivation;
        }
        /// <summary>
        /// NumSer fills {0} and qryUpdSer {1}; SerialsNotConfirmed below uses the same order.
        /// </summary>
        public static string SerialsNotActivated(int NumSer, string qryUpdSer)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.SerialsNotActivated, NumSer, qryUpdSer);
            return sb.ToString();
        }
        public static string newConfirmation()
        {
            return Properties.Resources.newConfirmation;
        }
        public static string SerialsNotConfirmed(int NumSer, string qryUpdSer)
        {
            StringBuilder sb = new StringBuilder(200);
            sb.AppendFormat(Properties.Resources.SerialsNotConfirmed, NumSer, qryUpdSer);
            return sb.ToString();
        }
        /// <summary>
        /// ConfigurationCode fills {0}; cfgDisabled, newCfgFailed and updateCfgFailed follow the
        /// same single-value shape.
        /// </summary>
        public static string badOptions(string ConfigurationCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.badOptions, ConfigurationCode);
            return sb.ToString();
        }
        /// <summary>
        /// Version fills {0} and ConfigurationCode {1}.
        /// </summary>
        public static string badVersion(string Version, string ConfigurationCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.badVersion, Version, ConfigurationCode);
            return sb.ToString();
        }
        public static string cfgDisabled(string ConfigurationCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.cfgDisabled, ConfigurationCode);
            return sb.ToString();
        }
        public static string cfgInvalid()
        {
            return Properties.Resources.cfgInvalid;
        }
        public static string newCfgFailed(string ConfigurationCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.newCfgFailed, ConfigurationCode);
            return sb.ToString();
        }
        public static string pingFagmentsFailed()
        {
            return Properties.Resources.pingFagmentsFailed;
        }
        public static string pingModulesFailed()
        {
            return Properties.Resources.pingModulesFailed;
        }
        public static string pingInfoFailed()
        {
            return Properties.Resources.pingInfoFailed;
        }
        public static string updateCfgFailed(string ConfigurationCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.updateCfgFailed, ConfigurationCode);
            return sb.ToString();
        }
        /// <summary>
        /// MaxCompanies is a short formatted as a plain number in {0}, with ConfigurationCode in
        /// {1}.
        /// </summary>
        public static string cfgMaxCompany(short MaxCompanies, string ConfigurationCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.cfgMaxCompany, MaxCompanies, ConfigurationCode);
            return sb.ToString();
        }
        public static string comapnyIDInvalid()
        {
            return Properties.Resources.comapnyIDInvalid;
        }
        public static string comapnyInvalid()
        {
            return Properties.Resources.comapnyInvalid;
        }
        public static string disableCompanyFailed()
        {
            return Properties.Resources.disableCompanyFailed;
        }
        public static string pingCompanyFailed()
        {
            return Properties.Resources.pingCompanyFailed;
        }
        public static string noCurrentCompany()
        {
            return Properties.Resources.noCurrentCompany;
        }
        /// <summary>
        /// Same shape as cfgMaxCompany: MaxHosts in {0}, ConfigurationCode in {1}.
        /// </summary>
        public static string cfgMaxHost(short MaxHosts, string ConfigurationCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.cfgMaxHost, MaxHosts, ConfigurationCode);
            return sb.ToString();
        }
        public static string hostIDInvalid()
        {
            return Properties.Resources.hostIDInvalid;
        }
        public static string hostInvalid()
        {
            return Properties.Resources.hostInvalid;
        }
        public static string disableHostFailed()
        {
            return Properties.Resources.disableHostFailed;
        }
        public static string pingHostFailed()
        {
            return Properties.Resources.pingHostFailed;
        }
        public static string noCurrentHost()
        {
            return Properties.Resources.noCurrentHost;
        }
        /// <summary>
        /// AppDataFile fills {0}; licMissing uses the same shape.
        /// </summary>
        public static string licFile(string AppDataFile)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.licFile, AppDataFile);
            return sb.ToString();
        }
        public static string licMissing(string AppDataFile)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.licMissing, AppDataFile);
            return sb.ToString();
        }
        public static string mbNOReceiver()
        {
            return Properties.Resources.mbNOReceiver;
        }
        /// <summary>
        /// Service fills {0}.
        /// </summary>
        public static string msSERVICENOTWORKING(string Service)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.msSERVICENOTWORKING, Service);
            return sb.ToString();
        }
        /// <summary>
        /// From is turned into text before formatting, so it always uses the current culture's
        /// general pattern; a format specifier on {1} in the template would have no effect, because
        /// a string ignores it. Service fills {0} and FromService {2}.
        /// </summary>
        public static string moSERVICENOTWORKING(string Service, DateTime From, string FromService)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.moSERVICENOTWORKING, Service, From.ToString(), FromService);
            return sb.ToString();
        }
        /// <summary>
        /// bNFS selects msUPDATENFS or msUPDATECONFIGURATION; both templates are given AddOns as
        /// {0} and ConfigurationCode as {1}, and a template may leave either one unused without
        /// error.
        /// </summary>
        public static string msUPDATE(bool bNFS, string AddOns, string ConfigurationCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(bNFS ? Properties.Resources.msUPDATENFS : Properties.Resources.msUPDATECONFIGURATION, AddOns, ConfigurationCode);
            return sb.ToString();
        }
        public static string msPING_Failed()
        {
            return Properties.Resources.msPING_Failed;
        }
        /// <summary>
        /// Same selection by bNFS between msPINGNFS and msPINGCONFIGURATION, with AddOns {0} and
        /// ConfigurationCode {1}.
        /// </summary>
        public static string msPING(bool bNFS, string AddOns, string ConfigurationCode)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(bNFS ? Properties.Resources.msPINGNFS : Properties.Resources.msPINGCONFIGURATION, AddOns, ConfigurationCode);
            return sb.ToString();
        }
        /// <summary>
        /// Name fills {0}.
        /// </summary>
        public static string mo_Dear(string Name)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(Properties.Resources.mo_Dear, Name);
            return sb.ToString();
        }
        /// <summary>
        /// bNFS picks moUPDATENFS or moUPDATECONFIGURATION; only AddOns is supplied, so either
        /// template may use {0} alone.
        /// </summary>
        public static string moUPDATE(bool bNFS, string AddOns)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(bNFS ? Properties.Resources.moUPDATENFS : Properties.Resources.moUPDATECONFIGURATION, AddOns);
            return sb.ToString();
        }
        /// <summary>
        /// Same as moUPDATE but choosing between moPINGNFS and moPINGCONFIGURATION.
        /// </summary>
        public static string moPING(bool bNFS, string AddOns)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(bNFS ? Properties.Resources.moPINGNFS : Properties.Resources.moPINGCONFIGURATION, AddOns);
            return sb.ToString();
        }
        public static string moPING_Failed()
        {
            return Properties.Resources.moPING_Failed;
        }
        public static string mo_EULA()
        {
            return Properties.Resources.mo_EULA;
        }
        /// <summary>
        /// Decrypt true returns mo_XmlDecrypt, false returns mo_XmlEncrypt, without formatting.
        /// </summary>
        public static string mo_Xml(bool Decrypt)
        {
            return Decrypt
                ? Properties.Resources.mo_XmlDecrypt
                : Properties.Resources.mo_XmlEncrypt;
        }
        public static string mo_Privacy()
        {
            return Properties.Resources.mo_Privacy;
        }
        public static string PrivacyRequiredStatement()
        {
            return Properties.Resources.PrivacyRequiredStatement;
        }
        public static string PrivacyOptionalStatement()
        {
            return Properties.Resources.PrivacyOptionalStatement;
        }
        /// <summary>
        /// Overloads the parameterless mo_Privacy: OK picks mo_PrivacyOK, otherwise mo_PrivacyKO,
        /// and either gets RefNo as {0}.
        /// </summary>
        public static string mo_Privacy(bool OK,string RefNo)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat(OK ? Properties.Resources.mo_PrivacyOK : Properties.Resources.mo_PrivacyKO,
                RefNo);
            return sb.ToString();
        }
        public static string mo_Sincerely()
        {
            return Properties.Resources.mo_Sincerely;
        }
        /// <summary>
        /// Returned as stored, like the other parameterless entries.
        /// </summary>
        public static string mo_Disclaim()
        {
            return Properties.Resources.mo_Disclaim;
        }
    }
}
