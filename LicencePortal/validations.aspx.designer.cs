public partial class Validations
{
    protected System.Web.UI.WebControls.GridView ValidationsGrid;
}
