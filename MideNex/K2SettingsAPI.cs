using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace MideNex
{
    /// <summary>
    /// Object used for the API settings of the CALRELIO environment.
    /// </summary>
    public class K2SettingsAPI
    {
        /// <summary>
        /// Returns the full path to the K2_Server App_Data directory.
        /// </summary>
        public string appdatapath { get; set; }
        /// <summary>
        /// Returns or sets the full path to the M4 GO! Web API project appsettings.json file.
        /// </summary>
        public string apppathM4GO { get; set; }
        /// <summary>
        /// Returns or sets the full path to the M4 GO! Web API project customsettings.json file.
        /// </summary>
        public string custpathM4GO { get; set; }
        /// <summary>
        /// Only used by MAGOWEBCustom, list of subscriptions and its appsettings.json paths
        /// </summary>
        public string apppathMagoWeb { get; set; }
        /// <summary>
        /// Returns or sets the system sql credentials.
        /// </summary>
        public K2SysSql syssql { get; set; }
        /// <summary>
        /// Returns or sets the companies credentials.
        /// </summary>
        public IEnumerable<K2CompanySql> compsql { get; set; }
        /// <summary>
        /// Returns or sets the companies index sql settings.
        /// </summary>
        public K2ConfigSql configsql { get; set; }
        /// <summary>
        /// Returns or sets the emailing credentials.
        /// </summary>
        public K2eMail email { get; set; }
        /// <summary>
        /// Returns or sets the URL to get the local api service.
        /// </summary>
        public K2WebService K2_Server { get; set; }
        /// <summary>
        /// Returns or sets the URL to get the login manager service.
        /// </summary>
        public K2WebService M4GOLoginManager { get; set; }
        /// <summary>
        /// Returns or sets the URL to get the tablesworking manager service.
        /// </summary>
        public K2WebService M4GOTbServices { get; set; }
        /// <summary>
        /// Returns or sets the URL to get the lock manager service.
        /// </summary>
        public K2WebService M4GOLockManager { get; set; }
        /// <summary>
        /// Returns or sets the collection of MagoWeb subscription services.
        /// </summary>
        public IEnumerable<K2WebService> MagoWebSubscriptions { get; set; }
        /// <summary>
        /// Obtain the subscription credentials.
        /// </summary>
        /// <param name="subscription">The name of the subscription.</param>
        /// <returns>The K2WebService object with the server information.</returns>
        public K2WebService Get(string subscription)
        {
            if (MagoWebSubscriptions != null)
            {
                foreach (K2WebService ws in MagoWebSubscriptions)
                {
                    if (string.Compare(ws.subscription, subscription, true) == 0) return ws;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns or sets the collection of CALRELIO requests types.
        /// </summary>
        public K2Requests requests { get; set; }
        /// <summary>
        /// Load the K2SettingsAPI from appsettings.json string content.
        /// </summary>
        /// <param name="appsettings">The appsettings.json file path.</param>
        /// <param name="customsettings">The customsettings.json or customsettings_MagoWebCustom.json file path.</param>
        /// <param name="M4GO">True for customsettings of M4GO web page.</param>
        /// <param name="ServiceLog">The name of the caller service.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>The K2SettingsAPI object with its settings options.</returns>
        public static K2SettingsAPI Load(string appsettings, string customsettings, bool M4GO, K2ServiceLog ServiceLog, ILogger Logger)
        {
            K2SettingsAPI settings = new K2SettingsAPI();

            /* load appsettings.json. This file is mandatory. */
            try
            {
                using (StreamReader r = new StreamReader(appsettings))
                {
                    settings = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(r.ReadToEnd()).settings ?? settings;
                }
            }
            catch (Exception ex)
            {
                K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2SettingsAPI), nameof(K2SettingsAPI.Load), ex);
            }

            /* load appsettings.Production.json. This file is optional. */
            string fullappsettings = appsettings.Replace("\\appsettings.json", "\\appsettings.Production.json");
            if (File.Exists(fullappsettings))
            {
                try
                {
                    using (StreamReader r = new StreamReader(fullappsettings))
                    {
                        K2SettingsAPI envsettings = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(r.ReadToEnd()).settings;

                        settings.Merge(envsettings);
                    }
                }
                catch (Exception ex)
                {
                    K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2SettingsAPI), nameof(K2SettingsAPI.Load), ex);
                }
            }

            /* load the custom settings. This file is mandatory. */
            try
            {
                using (StreamReader r = new StreamReader(customsettings))
                {
                    K2SettingsAPI envsettings = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(r.ReadToEnd()).settings;

                    settings.Merge(envsettings);
                }
            }
            catch (Exception ex)
            {
                K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2SettingsAPI), nameof(K2SettingsAPI.Load), ex);
            }

            /* load the production custom settings. This file is optional. */
            string fullcustsettings;
            if (M4GO)
                fullcustsettings = customsettings.Replace("\\customsettings.json", "\\customsettings.Production.json");
            else
                fullcustsettings = customsettings.Replace("\\customsettings_MagoWebCustom.json", "\\customsettings_MagoWebCustom.Production.json");
            if (File.Exists(fullcustsettings))
            {
                try
                {
                    using (StreamReader r = new StreamReader(fullcustsettings))
                    {
                        K2SettingsAPI envsettings = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(r.ReadToEnd()).settings;

                        settings.Merge(envsettings);
                    }
                }
                catch (Exception ex)
                {
                    K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2SettingsAPI), nameof(K2SettingsAPI.Load), ex);
                }
            }

            return settings;
        }
        /// <summary>
        /// Create a new instance of K2SettingsAPI class object
        /// </summary>
        public K2SettingsAPI()
        {
        }
        /// <summary>
        /// Copy constructor for the K2SettingsAPI class object
        /// </summary>
        /// <param name="refSettings">The settings to be copied.</param>
        public K2SettingsAPI(K2SettingsAPI refSettings)
        {
            Merge(refSettings);
        }
        /// <summary>
        /// Copy the options from another settings object.
        /// </summary>
        /// <param name="envSettings">The settings overriding the current ones.</param>
        public void Merge(K2SettingsAPI envSettings)
        {
            if (envSettings != null)
            {
                if (!string.IsNullOrWhiteSpace(envSettings.appdatapath)) appdatapath = envSettings.appdatapath;
                if (!string.IsNullOrWhiteSpace(envSettings.apppathM4GO)) apppathM4GO = envSettings.apppathM4GO;
                if (!string.IsNullOrWhiteSpace(envSettings.custpathM4GO)) custpathM4GO = envSettings.custpathM4GO;
                if (!string.IsNullOrWhiteSpace(envSettings.apppathMagoWeb)) apppathMagoWeb = envSettings.apppathMagoWeb;

                if (envSettings.syssql != null)
                {
                    if (syssql == null) syssql = new K2SysSql(envSettings.syssql);
                    else syssql.Merge(envSettings.syssql);
                }

                if (envSettings.compsql != null)
                {
                    if (compsql == null) compsql = Enumerable.Empty<K2CompanySql>();
                    for (int i = 0; i < envSettings.compsql.Count(); i++)
                    {
                        if (i < compsql.Count()) compsql.ElementAt(i).Merge(envSettings.compsql.ElementAt(i));
                        else compsql = compsql.Append(new K2CompanySql(envSettings.compsql.ElementAt(i)));
                    }
                }

                if (envSettings.configsql != null)
                {
                    if (configsql == null) configsql = new K2ConfigSql(envSettings.configsql);
                    else configsql.Merge(envSettings.configsql);
                }

                if (envSettings.email != null)
                {
                    if (email == null) email = new K2eMail(envSettings.email);
                    else email.Merge(envSettings.email);
                }

                if (envSettings.K2_Server != null)
                {
                    if (K2_Server == null) K2_Server = new K2WebService(envSettings.K2_Server);
                    else K2_Server.Merge(envSettings.K2_Server);
                }

                if (envSettings.M4GOLoginManager != null)
                {
                    if (M4GOLoginManager == null) M4GOLoginManager = new K2WebService(envSettings.M4GOLoginManager);
                    else M4GOLoginManager.Merge(envSettings.M4GOLoginManager);
                }

                if (envSettings.M4GOTbServices != null)
                {
                    if (M4GOTbServices == null) M4GOTbServices = new K2WebService(envSettings.M4GOTbServices);
                    else M4GOTbServices.Merge(envSettings.M4GOTbServices);
                }

                if (envSettings.M4GOLockManager != null)
                {
                    if (M4GOLockManager == null) M4GOLockManager = new K2WebService(envSettings.M4GOLockManager);
                    else M4GOLockManager.Merge(envSettings.M4GOLockManager);
                }

                if (envSettings.MagoWebSubscriptions != null)
                {
                    if (MagoWebSubscriptions == null) MagoWebSubscriptions = Enumerable.Empty<K2WebService>();
                    for (int i = 0; i < envSettings.MagoWebSubscriptions.Count(); i++)
                    {
                        if (i < MagoWebSubscriptions.Count()) MagoWebSubscriptions.ElementAt(i).Merge(envSettings.MagoWebSubscriptions.ElementAt(i));
                        else MagoWebSubscriptions = MagoWebSubscriptions.Append(new K2WebService(envSettings.MagoWebSubscriptions.ElementAt(i)));
                    }
                }

                if (envSettings.requests != null)
                {
                    if (requests == null) requests = new K2Requests(envSettings.requests);
                    else requests.Merge(envSettings.requests);
                }
            }
        }
    }
}
