/*
 * Wraps two HTTP services, a main API and a token API, whose base addresses the constructor
 * derives from a host and an optional instance before pinging both and fetching a token. Each
 * public request method builds a fresh HttpClient with the shared Timeout, sends one GET or POST
 * to a relative path under its base address, and turns the reply into a bool, a raw string or a
 * UPServiceStatus. Callers pass the token from the constructor back in as Token. It encrypts
 * outgoing values through K2Crypt or the payload's own Encrypt, and decrypts replies through
 * K2Crypt or UPServiceStatus.Decrypt. Request failures are caught rather than thrown: the method
 * returns false or null and appends text to lastErrorMsg, which every method clears on entry, so
 * LastErrorMsg describes only the most recent call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MeldeVia.Server;
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;

namespace UP.OnLine
{
	public class UPOnLine
	{
		#region members
		/// <summary>
		/// Assigned by the constructor only after both base addresses are built and pinged; the
		/// requests themselves use the Uri values, not these strings.
		/// </summary>
		private string m_MAGOHost = string.Empty;
		private string m_MAGOInstance = string.Empty;
		/// <summary>
		/// Base address for every request except GetToken and PingK2. It ends in a slash, so
		/// relative paths such as "api/Notifies/get" are appended to it rather than replacing its
		/// last segment.
		/// </summary>
		private Uri m_API;
		/// <summary>
		/// Base address of the token service, read only by GetToken and, through Ping, by PingK2.
		/// </summary>
		private Uri m_K2_LocalAPI;
		/// <summary>
		/// The constructor replaces this with TimeoutMinutes only after its two pings, so those
		/// pings run with this twenty-minute value; each HttpClient takes its Timeout from here
		/// when it is created.
		/// </summary>
		private TimeSpan m_Timeout = TimeSpan.FromMinutes(20);

		/// <summary>
		/// Holds newline-terminated error text. Each request method clears it on entry and appends
		/// to it on failure, so it must be read right after the call whose failure it describes.
		/// </summary>
		protected string lastErrorMsg = string.Empty;
		#endregion

		#region properties
		public string MAGOHost
		{
			get
			{
				return m_MAGOHost;
			}
			private set
			{
				m_MAGOHost = value;
			}
		}

		public string MAGOInstance
        {
			get
			{
				return m_MAGOInstance;
			}
			private set
			{
				m_MAGOInstance = value;
			}
		}

		public Uri API
		{
			get
			{
				return m_API;
			}
			private set
			{
				m_API = value;
			}
		}

		public Uri K2localAPI
        {
			get
			{
				return m_K2_LocalAPI;
			}
			private set
			{
				m_K2_LocalAPI = value;
			}
		}

		/// <summary>
		/// The private setter means only the constructor changes it, so every later request on this
		/// instance shares one timeout.
		/// </summary>
		public TimeSpan Timeout
		{
			get
			{
				return m_Timeout;
			}
			private set
			{
				m_Timeout = value;
			}
		}

		/// <summary>
		/// Read-only view of lastErrorMsg; an empty string after a call means no failure was
		/// recorded for that call.
		/// </summary>
		public string LastErrorMsg
		{
			get
			{
				return lastErrorMsg;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Builds both base addresses, pings each, stores the settings and fetches a token
		/// synchronously. An unreachable service does not make it throw; it leaves Token empty and
		/// explains why in LastErrorMsg.
		/// </summary>
		public UPOnLine(string Host, string Instance, bool M4GO, int TimeoutMinutes, out string Token)
		{
			// Token stays empty unless GetToken returns non-blank text, so callers can test it
			// with string.IsNullOrEmpty.
			Token = string.Empty;
			// Ping failures are collected here because each Ping and the GetToken call clear
			// lastErrorMsg; without this copy the first failure would be lost.
			string notAlive = string.Empty;

			{
				{
					StringBuilder uri = new StringBuilder(100);
					if (M4GO)
					{
						uri.AppendFormat("http://{0}/{1}/UP_OnLineAPI/", Host, Instance);
					}
					else
					{
						uri.AppendFormat("http://{0}/MagoWeb_UP_OnLineAPI/", Host);
					}
					API = new Uri(uri.ToString());
					// Runs before the token request. A false result, whether from an error status,
					// an exception or a body that is not a true literal, only records a note, and
					// construction continues.
					if (!PingUP("UPOnLine", null))
					{
						notAlive += lastErrorMsg + API.ToString() + "not alive!\r\n";
					}
				}
				{
					StringBuilder uri = new StringBuilder(100);
					if (M4GO)
					{
						uri.AppendFormat("http://{0}/{1}/K2_ServerAPI/", Host, Instance);
					}
					else
					{
						uri.AppendFormat("http://{0}/MagoWeb_K2_ServerAPI/", Host);
					}
					K2localAPI = new Uri(uri.ToString());
					// PingK2 clears lastErrorMsg again, so the first ping's error survives only in
					// notAlive.
					if (!PingK2("UPOnLine", null))
					{
						notAlive += lastErrorMsg + K2localAPI.ToString() + "not alive!\r\n";
					}
				}
				// These are set after the pings, so the pings above used the default twenty-minute
				// Timeout rather than TimeoutMinutes.
				MAGOHost = Host;
				MAGOInstance = Instance;

				// TimeoutMinutes of 0 or less gives a TimeSpan that HttpClient's Timeout setter
				// rejects with ArgumentOutOfRangeException. Because each method creates its client
				// outside its try block, every later request would then fail with that exception
				// instead of returning null or false.
				Timeout = TimeSpan.FromMinutes(TimeoutMinutes);

				try
				{
					// Blocks the constructing thread until the token request ends. GetToken awaits
					// with ConfigureAwait(false), so its continuation does not need the context of
					// the thread blocked here.
					Task<string> getT = GetToken();
					getT.ConfigureAwait(false);
					getT.Wait();
					// GetToken returns null on failure and the raw body on success, so a blank
					// body is treated like a failure and Token stays empty.
					if (!string.IsNullOrWhiteSpace(getT.Result))
					{
						Token = getT.Result;
					}
				}
				catch (Exception exception)
				{
					// Task.Wait wraps faults in an AggregateException whose own message is
					// generic, so the inner exception's message is appended too.
					lastErrorMsg += exception.Message + "\r\n";
					if (exception.InnerException != null)
					{
						lastErrorMsg += exception.InnerException.Message + "\r\n";
					}
				}
				// GetToken cleared lastErrorMsg, so at this point it holds only token errors;
				// putting the ping notes first makes the final text read in call order.
				lastErrorMsg = notAlive + lastErrorMsg;
			}
		}
		#endregion

		#region private Methods
		/// <summary>
		/// Appends the text of each Error element directly under a Log child of the given element,
		/// one per line. A null element or a missing Log adds nothing, and lastErrorMsg is not
		/// cleared first.
		/// </summary>
		private void CheckLogError(XElement Xml)
		{
			if (Xml != null)
			{
				XElement xLog = Xml.Element("Log");
				if (xLog != null)
				{
					foreach (XElement xErr in xLog.Elements("Error"))
					{
						lastErrorMsg += xErr.Value + "\r\n";
					}
				}
			}
		}
		#endregion

		//	PingK2
		//===================================================================================
		/// <summary>
		/// check availability
		/// </summary>
		public bool PingK2(string From, bool? Force)
		{
			// Blocks until the ping completes and returns its result; Wait would rethrow a fault
			// wrapped in AggregateException, but Ping catches its own request errors.
			Task<bool> ping = Ping(From, Force, K2localAPI);
			ping.ConfigureAwait(false);
			ping.Wait();
			return ping.Result;
		}

		public bool PingUP(string From, bool? Force)
		{
			// Same as PingK2, but checks the main service at API.
			Task<bool> ping = Ping(From, Force, API);
			ping.ConfigureAwait(false);
			ping.Wait();
			return ping.Result;
		}

		/// <summary>
		/// Ping
		/// </summary>
		private async Task<bool> Ping(string From, bool? Force, Uri API)
		{
			// Clearing here means a successful ping also wipes any earlier error text, including
			// text the constructor is about to collect.
			lastErrorMsg = string.Empty;

			// The parameter API hides the property of the same name, so this client targets
			// whichever base address the caller passed; the using declaration disposes it when the
			// method returns.
			using var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			// The service answers with a plain-text boolean, which is parsed below.
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
			try
			{
				string req = "api/Ping/ping";
				// Force is only added when From is given. From "UPOnLine" with Force true yields
				// api/Ping/ping?From=UPOnLine&Force=true. Force false or null adds nothing, and a
				// blank From sends the bare path.
				if (!string.IsNullOrWhiteSpace(From))
				{
					req += "?From=" + From;
					if (Force.HasValue && Force.Value)
					{
						req += "&Force=" + bool.TrueString.ToLower();
					}
				}
				// ConfigureAwait(false) lets the continuation run on a pool thread, so PingK2 and
				// PingUP do not wait on a context they are themselves blocking.
				HttpResponseMessage response = await client.GetAsync(req).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					//	legge la stringa come bool
					if (bool.TryParse(await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false), out bool result))
					{
						// bool.TryParse ignores case and surrounding whitespace, so "True" and
						// "true" both count. Any other body falls through to false without an
						// error message.
						return result;
					}
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Ping/ping not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			// Reached on an error status, an exception or an unparsable body.
			return false;
		}

		//	GetToken
		//===================================================================================
		public async Task<string> GetToken()
		{
			// The constructor calls this, and its result is the key that callers later pass as
			// Token to the encrypting and decrypting methods.
			lastErrorMsg = string.Empty;

			// Targets the token service at K2localAPI; apart from PingK2, every other request goes
			// to API.
			var client = new HttpClient
			{
				BaseAddress = K2localAPI
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
			try
			{
				HttpResponseMessage response = await client.GetAsync("api/Tokens/token").ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// The body is returned as is, without trimming or parsing. An empty body gives
					// an empty string, which the constructor treats as no token.
					return await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Tokens/token not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			// Null marks failure; the reason is in LastErrorMsg.
			return null;
		}


		//	GetNotifiesServiceStatus
		//===================================================================================
		public async Task<UPServiceStatus> GetNotifiesServiceStatus(string Token)
		{
			// Reads the notifications service state without changing it and returns it decrypted
			// with Token.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.GetAsync("api/Notifies/servicestatus").ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					// JavaScriptSerializer maps JSON members onto UPServiceStatus by name. A body
					// of null yields a null status, so the Decrypt call throws; the catch records
					// that and the method returns null.
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
				// The status is returned only after Decrypt with the caller's Token completes; any
				// exception it raises is recorded below.
				status.Decrypt(Token);
					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Notifies/servicestatus not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	StartNotifiesService
		//===================================================================================
		public async Task<UPServiceStatus> StartNotifiesService(string Token, int WaitStatusMinutes)
		{
			// Asks the service to start and passes WaitStatusMinutes to the server as a query
			// value. The client's own Timeout still bounds how long this call waits for the reply.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				// Invariant formatting keeps the number free of culture-specific signs or digits,
				// so 5 becomes WaitStatusMinutes=5. The POST has no body, so all input travels in
				// the query string.
				HttpResponseMessage response = await client.PostAsync($"api/Notifies/startservice?WaitStatusMinutes={WaitStatusMinutes.ToString(NumberFormatInfo.InvariantInfo)}", null).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
					status.Decrypt(Token);
					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Notifies/startservice not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	StopNotifiesService
		//===================================================================================
		public async Task<UPServiceStatus> StopNotifiesService(string Token, int WaitStatusMinutes)
		{
			// Same request and reply handling as StartNotifiesService, posted to stopservice.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.PostAsync($"api/Notifies/stopservice?WaitStatusMinutes={WaitStatusMinutes.ToString(NumberFormatInfo.InvariantInfo)}", null).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
					status.Decrypt(Token);
					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Notifies/stopservice not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}

		//	PauseNotifiesService
		//===================================================================================
		public async Task<UPServiceStatus> PauseNotifiesService(string Token, int WaitStatusMinutes)
		{
			// Same request and reply handling as StartNotifiesService, posted to pauseservice.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.PostAsync($"api/Notifies/pauseservice?WaitStatusMinutes={WaitStatusMinutes.ToString(NumberFormatInfo.InvariantInfo)}", null).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
					status.Decrypt(Token);
					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Notifies/pauseservice not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}

		//	ContinueNotifiesService
		//===================================================================================
		public async Task<UPServiceStatus> ContinueNotifiesService(string Token, int WaitStatusMinutes)
		{
			// Same request and reply handling as StartNotifiesService, posted to continueservice.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.PostAsync($"api/Notifies/continueservice?WaitStatusMinutes={WaitStatusMinutes.ToString(NumberFormatInfo.InvariantInfo)}", null).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
					status.Decrypt(Token);
					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Notifies/continueservice not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	DeleteNotify
		//===================================================================================
		public async Task<bool> DeleteNotify(string Token, string Company, string User, DateTime Date, string GUID)
		{
			// Removes one notification identified by company, user, date and GUID, and returns the
			// server's true/false answer.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				// Company and User are encrypted with Token and then URL-encoded, so reserved
				// characters in the ciphertext reach the server intact. The date uses the sortable
				// pattern yyyy-MM-ddTHH:mm:ss, which drops fractions and time zone, and UrlEncode
				// escapes its colons as %3a. The encrypted GUID is wrapped in double quotes to
				// form a JSON string literal and sent as the body.
				HttpResponseMessage response = await client.PostAsync($"api/Notifies/delete?Company={HttpUtility.UrlEncode(K2Crypt.EncryptString(Company, Token))}" +
											$"&User={HttpUtility.UrlEncode(K2Crypt.EncryptString(User, Token))}" +
											$"&Date={HttpUtility.UrlEncode(Date.ToString(DateTimeFormatInfo.InvariantInfo.SortableDateTimePattern, DateTimeFormatInfo.InvariantInfo))}",
											new StringContent($"\"{K2Crypt.EncryptString(GUID, Token)}\"",
																System.Text.Encoding.UTF8, "application/json")).ConfigureAwait(continueOnCapturedContext: false);

				if (response.IsSuccessStatusCode)
				{
					// Any body other than a true/false literal counts as false, with no error
					// message.
					return bool.TryParse(await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false), out bool del) ? del : false;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Notifies/delete not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return false;
		}


		//	GetNotifies
		//===================================================================================
		public async Task<string> GetNotifies(string Company, string User, int MaxSuccess = 50, int MaxFailure = 50)
		{
			// Unlike DeleteNotify, Company and User are sent unencrypted and no Token is needed.
			// MaxSuccess and MaxFailure default to 50 each and are sent as invariant-culture query
			// values.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				// A null Company or User makes UrlEncode return null, which the interpolation
				// turns into an empty value such as Company=&User=.
				HttpResponseMessage response = await client.GetAsync($"api/Notifies/get?Company={HttpUtility.UrlEncode(Company)}" +
					$"&User={HttpUtility.UrlEncode(User)}" +
					$"&MaxSuccess={MaxSuccess.ToString(NumberFormatInfo.InvariantInfo)}" +
					$"&MaxFailure={MaxFailure.ToString(NumberFormatInfo.InvariantInfo)}").ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// Returns the JSON text unparsed; deserializing it is left to the caller.
					return await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Notifies/get not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	GetNotifyLog
		//===================================================================================
		public async Task<string> GetNotifyLog(string Token, string Company, DateTime Date, string GUID)
		{
			// Company and GUID go out in plain text, but the reply is ciphertext that is decrypted
			// with Token before being returned.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			// Asks for plain text because the reply is a single encrypted string rather than JSON.
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
			try
			{
				HttpResponseMessage response = await client.GetAsync($"api/Notifies/log?Company={HttpUtility.UrlEncode(Company)}" +
					$"&Date={HttpUtility.UrlEncode(Date.ToString(DateTimeFormatInfo.InvariantInfo.SortableDateTimePattern, DateTimeFormatInfo.InvariantInfo))}" +
					$"&GUID={HttpUtility.UrlEncode(GUID)}").ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// If DecryptString throws, the catch below records it and the method returns
					// null.
					return K2Crypt.DecryptString(await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false), Token);
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Notifies/log not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	GetJobs
		//===================================================================================
		public async Task<string> GetJobs(string Company, string Job)
		{
			// Needs no token: both filters are sent as plain URL-encoded query values, and the
			// JSON reply is returned as text.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.GetAsync($"api/Jobs/get?Company={HttpUtility.UrlEncode(Company)}" +
					$"&Job={HttpUtility.UrlEncode(Job)}"
					).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					return await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Jobs/get not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}



		//	PostTasks
		//===================================================================================
		public async Task<bool> PostTasks(string Token, UPRunTask Task)
		{
			// Inside this method Task names the UPRunTask parameter, not
			// System.Threading.Tasks.Task.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				// Encrypt is called on the caller's object before serialization, inside the try so
				// its exceptions are recorded; nothing in this method reverses that call.
				Task.Encrypt(Token);

				// Null properties are left out of the JSON, and Indented only adds whitespace.
				string content = JsonConvert.SerializeObject(Task, Formatting.Indented,
					new JsonSerializerSettings
					{
						NullValueHandling = NullValueHandling.Ignore
					});

				// The content type is set by hand because ByteArrayContent has none; it carries no
				// charset parameter, although the bytes are UTF-8.
				HttpContent byteContent = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
				byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				HttpResponseMessage response = await client.PostAsync($"api/Tasks/post", byteContent).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// A true/false literal in the body decides the result; anything else counts as
					// false without an error message.
					return bool.TryParse(await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false), out bool Succeeded) ? Succeeded : false;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Tasks/post not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return false;
		}


		//	GetTasks
		//===================================================================================
		public async Task<string> GetTasks(string Company, string User)
		{
			// Company and User go out unencrypted, and the JSON reply is returned as text without
			// parsing.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.GetAsync($"api/Tasks/get?Company={HttpUtility.UrlEncode(Company)}" +
					$"&User={HttpUtility.UrlEncode(User)}").ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					return await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Tasks/get not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	GetRequestsServiceStatus
		//===================================================================================
		public async Task<UPServiceStatus> GetRequestsServiceStatus(string Token)
		{
			// Reads the requests service state without changing it and decrypts it with Token, in
			// the same way as GetNotifiesServiceStatus.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.GetAsync("api/Requests/servicestatus").ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
				// A null result from Deserialize makes this call throw, which the catch turns into
				// a null return with a recorded message.
				status.Decrypt(Token);
					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/servicestatus not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	StartRequestsService
		//===================================================================================
		public async Task<UPServiceStatus> StartRequestsService(string Token, int WaitStatusMinutes)
		{
			// Same request and reply handling as StartNotifiesService, posted under api/Requests
			// instead of api/Notifies.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.PostAsync($"api/Requests/startservice?WaitStatusMinutes={WaitStatusMinutes.ToString(NumberFormatInfo.InvariantInfo)}", null).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
				status.Decrypt(Token);
					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/startservice not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	StopRequestsService
		//===================================================================================
		public async Task<UPServiceStatus> StopRequestsService(string Token, int WaitStatusMinutes)
		{
			// Same request and reply handling as StopNotifiesService, posted under api/Requests.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.PostAsync($"api/Requests/stopservice?WaitStatusMinutes={WaitStatusMinutes.ToString(NumberFormatInfo.InvariantInfo)}", null).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
				status.Decrypt(Token);
					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/stopservice not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}



		//	PauseRequestsService
		//===================================================================================
		public async Task<UPServiceStatus> PauseRequestsService(string Token, int WaitStatusMinutes)
		{
			// Same request and reply handling as PauseNotifiesService, posted under api/Requests.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.PostAsync($"api/Requests/pauseservice?WaitStatusMinutes={WaitStatusMinutes.ToString(NumberFormatInfo.InvariantInfo)}", null).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
				status.Decrypt(Token);
					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/pauseservice not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	ContinueRequestsService
		//===================================================================================
		public async Task<UPServiceStatus> ContinueRequestsService(string Token, int WaitStatusMinutes)
		{
			// Same request and reply handling as ContinueNotifiesService, posted under
			// api/Requests.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.PostAsync($"api/Requests/continueservice?WaitStatusMinutes={WaitStatusMinutes.ToString(NumberFormatInfo.InvariantInfo)}", null).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// deserializzazione base 2
					string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					JavaScriptSerializer ser = new JavaScriptSerializer();
					UPServiceStatus status = ser.Deserialize<UPServiceStatus>(responseContent);
					status.Decrypt(Token);

					return status;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/continueservice not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	PostRequest
		//===================================================================================
		public async Task<bool> PostRequest(string Token, UPNewRequest Request)
		{
			// Encrypts the request with Token, serializes it without null members and posts it to
			// api/Requests/post; the reply's true/false literal is the result.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				// Encrypt runs on the caller's object inside the try, so a failure there is
				// recorded and the method returns false without sending anything.
				Request.Encrypt(Token);

				string content = JsonConvert.SerializeObject(Request, Formatting.Indented,
					new JsonSerializerSettings
					{
						NullValueHandling = NullValueHandling.Ignore
					});

				HttpContent byteContent = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
				byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				HttpResponseMessage response = await client.PostAsync($"api/Requests/post", byteContent).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					return bool.TryParse(await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false), out bool Succeeded) ? Succeeded : false;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/post not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return false;
		}


		//	RetryRequest
		//===================================================================================
		public async Task<bool> RetryRequest(string Token, UPRetryRequest Request)
		{
			// Same flow as PostRequest for a UPRetryRequest, posted to api/Requests/retry; the
			// reply is read as a bool literal.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				Request.Encrypt(Token);

				string content = JsonConvert.SerializeObject(Request, Formatting.Indented,
					new JsonSerializerSettings
					{
						NullValueHandling = NullValueHandling.Ignore
					});

				HttpContent byteContent = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
				byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				HttpResponseMessage response = await client.PostAsync($"api/Requests/retry", byteContent).ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					return bool.TryParse(await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false), out bool Request_Id) ? Request_Id : false;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/retry not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return false;
		}



		//	DeleteRequest
		//===================================================================================
		public async Task<bool> DeleteRequest(string Token, string Company, DateTime Date, string GUID)
		{
			// Like DeleteNotify but without a user filter: only Company is encrypted in the query,
			// and the GUID is encrypted in the JSON string body.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.PostAsync($"api/Requests/delete?Company={HttpUtility.UrlEncode(K2Crypt.EncryptString(Company, Token))}" +
					$"&Date={HttpUtility.UrlEncode(Date.ToString(DateTimeFormatInfo.InvariantInfo.SortableDateTimePattern, DateTimeFormatInfo.InvariantInfo))}",
					new StringContent($"\"{K2Crypt.EncryptString(GUID, Token)}\"",
										System.Text.Encoding.UTF8, "application/json")).ConfigureAwait(continueOnCapturedContext: false);

				if (response.IsSuccessStatusCode)
				{
					return bool.TryParse(await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false), out bool Succeeded) ? Succeeded : false;
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/delete not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return false;
		}


		//	GetRequests
		//===================================================================================
		public async Task<string> GetRequests(string Company, string User, int MaxToDo = 100, int MaxDone = 50, int MaxFailed = 50)
		{
			// The defaults make the query end in &MaxToDo=100&MaxDone=50&MaxFailed=50; Company and
			// User are sent unencrypted and need no Token.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			try
			{
				HttpResponseMessage response = await client.GetAsync($"api/Requests/get?Company={HttpUtility.UrlEncode(Company)}" +
					$"&User={HttpUtility.UrlEncode(User)}" +
					$"&MaxToDo={MaxToDo.ToString(NumberFormatInfo.InvariantInfo)}" +
					$"&MaxDone={MaxDone.ToString(NumberFormatInfo.InvariantInfo)}" +
					$"&MaxFailed={MaxFailed.ToString(NumberFormatInfo.InvariantInfo)}").ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					//	deve tornare una stringa : è un json serializzato
					return await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/get not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}


		//	GetRequestLog
		//===================================================================================
		public async Task<string> GetRequestLog(string Token, string Company, DateTime Date, string GUID)
		{
			// Same flow as GetNotifyLog for a request: plain Company, date and GUID in the query,
			// and the reply decrypted with Token.
			lastErrorMsg = string.Empty;

			var client = new HttpClient
			{
				BaseAddress = API
				,
				Timeout = Timeout
			};

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
			try
			{
				HttpResponseMessage response = await client.GetAsync($"api/Requests/log?Company={HttpUtility.UrlEncode(Company)}" +
					$"&Date={HttpUtility.UrlEncode(Date.ToString(DateTimeFormatInfo.InvariantInfo.SortableDateTimePattern, DateTimeFormatInfo.InvariantInfo))}" +
					$"&GUID={HttpUtility.UrlEncode(GUID)}").ConfigureAwait(continueOnCapturedContext: false);
				if (response.IsSuccessStatusCode)
				{
					// A DecryptString exception is recorded by the catch below, and the method
					// returns null.
					return K2Crypt.DecryptString(await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false), Token);
				}
				else
				{
					lastErrorMsg += client.BaseAddress.ToString() + "api/Requests/log not completed with status: " + response.StatusCode.ToString() + "!\r\n";
				}
			}
			catch (Exception exception)
			{
				lastErrorMsg += exception.Message + "\r\n";
				if (exception.InnerException != null)
				{
					lastErrorMsg += exception.InnerException.Message + "\r\n";
				}
			}
			return null;
		}
	}
}
