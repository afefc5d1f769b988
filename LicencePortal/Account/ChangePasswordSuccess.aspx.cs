/// <summary>
/// An ASP.NET Web Forms page that asks the runtime for session state by implementing the
/// IRequiresSessionState marker. It exposes the current request's profile and application object as
/// typed properties, and its Page_Load handler does no work.
/// </summary>
public class Account_ChangePasswordSuccess : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    protected global::System.Web.Profile.DefaultProfile Profile {
        get {
            // The explicit cast throws InvalidCastException if the context holds a profile of
            // another type, and yields null if the context has no profile.
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    protected global::System.Web.HttpApplication ApplicationInstance {
        get {
            return ((global::System.Web.HttpApplication)(this.Context.ApplicationInstance));
        }
    }
    
    /// <summary>
    /// The handler is empty, so loading the page runs no code of its own.
    /// </summary>
    protected void Page_Load(object sender, global::System.EventArgs e) {
    }
}
