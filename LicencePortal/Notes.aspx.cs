/*
 * Shows a licence's notes and attached files as a tree on a web page. On first load, for a user
 * with a role, Page_Load takes the licence notes XML from session and transforms it with an XSLT
 * into flat rows. It regroups the rows into Table, Sub, Order, Note and File elements and binds
 * them to the TreeView. TreeNodeDataBound sets each node's label and expansion by element name.
 * Selecting a depth-1 node makes it the current licence and opens the licence page.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

public class Notes : System.Web.UI.Page
{
	protected TreeView tvLicenceNotes;
	protected Panel pnLicenceNotes;

	/// <summary>
	/// Typed view of the master page, so its licence members can be used without casting each time.
	/// </summary>
	public new SiteMaster Master
	{
		get
		{
			return (SiteMaster)base.Master;
		}
	}

	protected void Page_Init(object sender, EventArgs e)
	{
		Master.SelectedMenu("Notes");
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		string role = MagoWrapper.GetRole(base.Session, base.Server);
		// Only the first load builds the tree; on postbacks the tree is restored from view state.
		if (!string.IsNullOrWhiteSpace(role) && !base.IsPostBack)
		{
			this.Master.LoadLicenceNotes(this.Master.Licence);
			StringWriter stringWriter = new StringWriter();
			XslCompiledTransform xslCompiledTransform = new XslCompiledTransform();
			xslCompiledTransform.Load(String.Concat(base.Server.MapPath("~"), "\\App_Data\\LicenceNotes.xslt"));
			// Expects Session["xmlLicenceNotes"] to hold an XmlDocument by now; the cast and
			// CreateNavigator throw if it is missing.
			xslCompiledTransform.Transform(((XmlDocument)base.Session["xmlLicenceNotes"]).CreateNavigator(), null, stringWriter);
			XmlDocument xmlNotes = new XmlDocument();
			xmlNotes.LoadXml(stringWriter.ToString());
			XmlDocument xmlTree = new XmlDocument();
			xmlTree.AppendChild(xmlTree.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement xmlTable = xmlTree.CreateElement("Table");
			XmlAttribute xmlCode = xmlTree.CreateAttribute("Code");
			xmlTable.Attributes.Append(xmlCode);
			xmlTree.AppendChild(xmlTable);
			XmlElement xmlSub = null;
			XmlElement xmlOrder = null;
			string prevSub = null;
			string prevOrder = null;
			// Each transformed row must carry Code, SubCode, OrderCode, Description and FileName
			// attributes, or the indexer returns null and .Value throws.
			for (int i = 0; i < xmlNotes.DocumentElement.ChildNodes.Count; i++)
			{
				XmlNode xmlRow = xmlNotes.DocumentElement.ChildNodes[i];
				if (i == 0)
				{
					// The root Code is taken from the first row only; with no rows it stays empty.
					xmlCode.Value = xmlRow.Attributes["Code"].Value;
				}
				string sub = xmlRow.Attributes["SubCode"].Value;
				// A new group opens only when the value differs from the previous row, so rows
				// must arrive grouped. With SubCodes A, A, B, A this gives three Sub elements, and
				// the second A is a separate node.
				if (sub != prevSub)
				{
					prevSub = sub;
					// An empty SubCode closes the current Sub, so later Orders and notes attach to
					// the Table.
					if (sub != "")
					{
						xmlSub = xmlTree.CreateElement("Sub");
						XmlAttribute xmlSubAttribute = xmlTree.CreateAttribute("Sub");
						xmlSubAttribute.Value = sub;
						xmlSub.Attributes.Append(xmlSubAttribute);
						xmlTable.AppendChild(xmlSub);
					}
					else
					{
						xmlSub = null;
					}
				}
				string order = xmlRow.Attributes["OrderCode"].Value;
				if (order != prevOrder)
				{
					prevOrder = order;
					if (order != "")
					{
						xmlOrder = xmlTree.CreateElement("Order");
						XmlAttribute xmlOrderAttribute = xmlTree.CreateAttribute("Order");
						xmlOrderAttribute.Value = order;
						xmlOrder.Attributes.Append(xmlOrderAttribute);
						if (xmlSub != null)
						{
							xmlSub.AppendChild(xmlOrder);
						}
						else
						{
							xmlTable.AppendChild(xmlOrder);
						}
					}
					else
					{
						xmlOrder = null;
					}
				}
				if (!string.IsNullOrWhiteSpace(xmlRow.Attributes["Description"].Value))
				{
					XmlElement xmlNote = xmlTree.CreateElement("Note");
					XmlAttribute xmlDescription = xmlTree.CreateAttribute("Description");
					xmlDescription.Value = xmlRow.Attributes["Description"].Value;
					xmlNote.Attributes.Append(xmlDescription);
					// Notes and files go under the deepest open group: Order first, then Sub, then
					// Table.
					if (xmlOrder != null)
					{
						xmlOrder.AppendChild(xmlNote);
					}
					else if (xmlSub != null)
					{
						xmlSub.AppendChild(xmlNote);
					}
					else
					{
						xmlTable.AppendChild(xmlNote);
					}
				}
				if (!string.IsNullOrWhiteSpace(xmlRow.Attributes["FileName"].Value))
				{
					XmlElement xmlFile = xmlTree.CreateElement("File");
					XmlAttribute xmlFileName = xmlTree.CreateAttribute("FileName");
					xmlFileName.Value = xmlRow.Attributes["FileName"].Value;
					xmlFile.Attributes.Append(xmlFileName);
					if (xmlOrder != null)
					{
						xmlOrder.AppendChild(xmlFile);
					}
					else if (xmlSub != null)
					{
						xmlSub.AppendChild(xmlFile);
					}
					else
					{
						xmlTable.AppendChild(xmlFile);
					}
				}
			}
			// Caching is off so each first load binds the freshly built tree rather than a cached
			// copy.
			XmlDataSource xmlDataSource = new XmlDataSource()
			{
				EnableCaching = false,
				Data = xmlTree.InnerXml
			};
			xmlDataSource.DataBind();
			// The ValuePath split in tvLicenceNotes_SelectedNodeChanged relies on this separator,
			// so codes containing the default '/' still split correctly.
			this.tvLicenceNotes.PathSeparator = '§';
			this.tvLicenceNotes.DataSource = xmlDataSource;
			this.tvLicenceNotes.DataBind();
		}
	}

	protected void tvLicenceNotes_SelectedNodeChanged(object sender, EventArgs e)
	{
		// Depth 1 is a direct child of the Table root. Its ValuePath is split at the first
		// separator, so "L1§S2" gives licence "L1" and sub-licence "S2".
		if (this.tvLicenceNotes.SelectedNode.Depth == 1 && this.tvLicenceNotes.SelectedNode.ValuePath.IndexOf(this.tvLicenceNotes.PathSeparator) > 0)
		{
			string licence = this.tvLicenceNotes.SelectedNode.ValuePath.Substring(0, this.tvLicenceNotes.SelectedNode.ValuePath.IndexOf(this.tvLicenceNotes.PathSeparator));
			string subLicence = this.tvLicenceNotes.SelectedNode.ValuePath.Substring(this.tvLicenceNotes.SelectedNode.ValuePath.IndexOf(this.tvLicenceNotes.PathSeparator) + 1);
			this.Master.SetCurrentLicence(licence, subLicence, false, false);
			// Passing true ends the response, so nothing after the redirect runs.
			base.Response.Redirect("~/Licence.aspx", true);
		}
	}

	/// <summary>
	/// Labels come from the page's local resources with the encoded value filled in. Only the root
	/// and the Sub matching the master's current sub-licence start expanded.
	/// </summary>
	protected void tvLicenceNotes_TreeNodeDataBound(object sender, TreeNodeEventArgs e)
	{
		XmlNode xmlNode = (XmlNode)e.Node.DataItem;
		string name = xmlNode.Name;
		if (name != null)
		{
			if (name == "Table")
			{
				e.Node.Text = string.Format(this.GetLocalResourceObject("Licence").ToString(), HttpUtility.HtmlEncode(xmlNode.Attributes["Code"].Value));
				e.Node.Expanded = true;
			}
			else if (name == "Sub")
			{
				e.Node.Text = string.Format(this.GetLocalResourceObject("SubLicence").ToString(), HttpUtility.HtmlEncode(xmlNode.Attributes["Sub"].Value));
				e.Node.Expanded = this.Master.SubLicence == xmlNode.Attributes["Sub"].Value;
			}
			else if (name == "Order")
			{
				e.Node.Text = string.Format(this.GetLocalResourceObject("Order").ToString(), HttpUtility.HtmlEncode(xmlNode.Attributes["Order"].Value));
				e.Node.Expanded = false;
			}
			else if (name == "Note")
			{
				// Encoded because the TreeView writes node text as HTML.
				e.Node.Text = HttpUtility.HtmlEncode(xmlNode.Attributes["Description"].Value);
			}
			else if (name == "File")
			{
				e.Node.Text = HttpUtility.HtmlEncode(xmlNode.Attributes["FileName"].Value);
			}
		}
	}
}
