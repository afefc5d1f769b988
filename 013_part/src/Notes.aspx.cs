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
		string str = MagoWrapper.GetRole(base.Session, base.Server);
		if (!string.IsNullOrWhiteSpace(str) && !base.IsPostBack)
		{
			this.Master.LoadLicenceNotes(this.Master.Licence);
			StringWriter stringWriter = new StringWriter();
			XslCompiledTransform xslCompiledTransform = new XslCompiledTransform();
			xslCompiledTransform.Load(String.Concat(base.Server.MapPath("~"), "\\App_Data\\LicenceNotes.xslt"));
			xslCompiledTransform.Transform(((XmlDocument)base.Session["xmlLicenceNotes"]).CreateNavigator(), null, stringWriter);
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(stringWriter.ToString());
			XmlDocument xmlDocument1 = new XmlDocument();
			xmlDocument1.AppendChild(xmlDocument1.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement xmlElement = xmlDocument1.CreateElement("Table");
			XmlAttribute xmlAttribute = xmlDocument1.CreateAttribute("Code");
			xmlElement.Attributes.Append(xmlAttribute);
			xmlDocument1.AppendChild(xmlElement);
			XmlElement xmlElement2 = null;
			XmlElement xmlElement1 = null;
			string value = null;
			string str1 = null;
			for (int i = 0; i < xmlDocument.DocumentElement.ChildNodes.Count; i++)
			{
				XmlNode childNodes = xmlDocument.DocumentElement.ChildNodes[i];
				if (i == 0)
				{
					xmlAttribute.Value = childNodes.Attributes["Code"].Value;
				}
				string value1 = childNodes.Attributes["SubCode"].Value;
				if (value1 != value)
				{
					value = value1;
					if (value1 != "")
					{
						xmlElement2 = xmlDocument1.CreateElement("Sub");
						XmlAttribute xmlAttribute1 = xmlDocument1.CreateAttribute("Sub");
						xmlAttribute1.Value = value1;
						xmlElement2.Attributes.Append(xmlAttribute1);
						xmlElement.AppendChild(xmlElement2);
					}
					else
					{
						xmlElement2 = null;
					}
				}
				string value2 = childNodes.Attributes["OrderCode"].Value;
				if (value2 != str1)
				{
					str1 = value2;
					if (value2 != "")
					{
						xmlElement1 = xmlDocument1.CreateElement("Order");
						XmlAttribute xmlAttribute2 = xmlDocument1.CreateAttribute("Order");
						xmlAttribute2.Value = value2;
						xmlElement1.Attributes.Append(xmlAttribute2);
						if (xmlElement2 != null)
						{
							xmlElement2.AppendChild(xmlElement1);
						}
						else
						{
							xmlElement.AppendChild(xmlElement1);
						}
					}
					else
					{
						xmlElement1 = null;
					}
				}
				if (!string.IsNullOrWhiteSpace(childNodes.Attributes["Description"].Value))
				{
					XmlElement xmlElement3 = xmlDocument1.CreateElement("Note");
					XmlAttribute xmlAttribute3 = xmlDocument1.CreateAttribute("Description");
					xmlAttribute3.Value = childNodes.Attributes["Description"].Value;
					xmlElement3.Attributes.Append(xmlAttribute3);
					if (xmlElement1 != null)
					{
						xmlElement1.AppendChild(xmlElement3);
					}
					else if (xmlElement2 != null)
					{
						xmlElement2.AppendChild(xmlElement3);
					}
					else
					{
						xmlElement.AppendChild(xmlElement3);
					}
				}
				if (!string.IsNullOrWhiteSpace(childNodes.Attributes["FileName"].Value))
				{
					XmlElement xmlElement4 = xmlDocument1.CreateElement("File");
					XmlAttribute xmlAttribute4 = xmlDocument1.CreateAttribute("FileName");
					xmlAttribute4.Value = childNodes.Attributes["FileName"].Value;
					xmlElement4.Attributes.Append(xmlAttribute4);
					if (xmlElement1 != null)
					{
						xmlElement1.AppendChild(xmlElement4);
					}
					else if (xmlElement2 != null)
					{
						xmlElement2.AppendChild(xmlElement4);
					}
					else
					{
						xmlElement.AppendChild(xmlElement4);
					}
				}
			}
			XmlDataSource xmlDataSource = new XmlDataSource()
			{
				EnableCaching = false,
				Data = xmlDocument1.InnerXml
			};
			xmlDataSource.DataBind();
			this.tvLicenceNotes.PathSeparator = '§';
			this.tvLicenceNotes.DataSource = xmlDataSource;
			this.tvLicenceNotes.DataBind();
		}
	}

	protected void tvLicenceNotes_SelectedNodeChanged(object sender, EventArgs e)
	{
		if (this.tvLicenceNotes.SelectedNode.Depth == 1 && this.tvLicenceNotes.SelectedNode.ValuePath.IndexOf(this.tvLicenceNotes.PathSeparator) > 0)
		{
			string str = this.tvLicenceNotes.SelectedNode.ValuePath.Substring(0, this.tvLicenceNotes.SelectedNode.ValuePath.IndexOf(this.tvLicenceNotes.PathSeparator));
			string str1 = this.tvLicenceNotes.SelectedNode.ValuePath.Substring(this.tvLicenceNotes.SelectedNode.ValuePath.IndexOf(this.tvLicenceNotes.PathSeparator) + 1);
			this.Master.SetCurrentLicence(str, str1, false, false);
			base.Response.Redirect("~/Licence.aspx", true);
		}
	}

	protected void tvLicenceNotes_TreeNodeDataBound(object sender, TreeNodeEventArgs e)
	{
		XmlNode xmlNodes = (XmlNode)e.Node.DataItem;
		string name = xmlNodes.Name;
		if (name != null)
		{
			if (name == "Table")
			{
				e.Node.Text = string.Format(this.GetLocalResourceObject("Licence").ToString(), HttpUtility.HtmlEncode(xmlNodes.Attributes["Code"].Value));
				e.Node.Expanded = true;
			}
			else if (name == "Sub")
			{
				e.Node.Text = string.Format(this.GetLocalResourceObject("SubLicence").ToString(), HttpUtility.HtmlEncode(xmlNodes.Attributes["Sub"].Value));
				e.Node.Expanded = new bool?(this.Master.SubLicence == xmlNodes.Attributes["Sub"].Value);
			}
			else if (name == "Order")
			{
				e.Node.Text = string.Format(this.GetLocalResourceObject("Order").ToString(), HttpUtility.HtmlEncode(xmlNodes.Attributes["Order"].Value));
				e.Node.Expanded = false;
			}
			else if (name == "Note")
			{
				e.Node.Text = HttpUtility.HtmlEncode(xmlNodes.Attributes["Description"].Value);
			}
			else if (name == "File")
			{
				e.Node.Text = HttpUtility.HtmlEncode(xmlNodes.Attributes["FileName"].Value);
			}
		}
	}
}
