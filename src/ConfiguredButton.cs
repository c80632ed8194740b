using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace TorneLio
{
    /// <summary>
    /// A button on the CTI Control Panel
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ConfiguredButton : Button, IConfiguredButtonInterface
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public ConfiguredButton(string name)
        {
            this.Text = name;
        }

        #region Member Fields
        /// <summary>
        /// Copied from the configured button type so the handlers can tell buttons apart.
        /// </summary>
        public XMLButtonType TypeOfButton { get; set;}


        public string ID { get; set; }

        /// <summary>
        /// Extension number
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// ButtonID and LampID come from the XML configuration and tie this control to a phone
        /// button and its lamp.
        /// </summary>
        public string ButtonID { get; set; }

        /// <summary>
        /// Lamp events are matched against this value to update LampState and the colour.
        /// </summary>
        public string LampID { get; set; }

        /// <summary>
        /// Call ID associated with button
        /// </summary>
        public string CallID { get; set; }

        /// <summary>
        /// DeviceID associated with button
        /// </summary>
        public string DeviceID { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// ACDLine, PrivateLine and BridgeLine are booleans here but are read from the XML as
        /// strings, so they must be converted when the button is built.
        /// </summary>
        public bool ACDLine { get; set; }

        public bool PrivateLine { get; set; }

        public bool BridgeLine { get; set; }


        /// <summary>
        /// Call Reason
        /// </summary>
        public RenrodorApplicationClientBase.CallReason CallReason { get; set; }

        /// <summary>
        /// Call State
        /// </summary>
        public RenrodorApplicationClientBase.CallState CallState { get; set; }

        /// <summary>
        /// Lamp State
        /// </summary>
        public RenrodorApplicationClientBase.LampState LampState { get; set; }

        #endregion

        /// <summary>
        /// Set the foreground (text) and background (color) of the button
        /// </summary>
        /// <param name="color"></param>
        public void SetButtonColor(RenrodorStateColor color)
        {
            // Call events may arrive off the UI thread; Invoke marshals the change and blocks
            // until the UI thread has applied it.
            if (InvokeRequired)
                this.Invoke(new MethodInvoker(() => { this.ForeColor = color.Foreground; this.BackColor = color.Background; }));
            else
            {
                this.ForeColor = color.Foreground;
                this.BackColor = color.Background;
            }
        }

        /// <summary>
        /// Same thread rule as SetButtonColor; Invoke waits for the UI thread, so calling it while
        /// that thread is blocked would hang.
        /// </summary>
        public void SetEnableFlag(bool enable_flag)
        {
            if (InvokeRequired)
                this.Invoke(new MethodInvoker(() => { this.Enabled = enable_flag; }));
            else
                this.Enabled = enable_flag;
        }

    }

    /// <summary>
    /// Allows custom configuration of buttons within XML file.
    /// </summary>
    [System.Serializable]
    [ExcludeFromCodeCoverage]
    [XmlRoot("CTIButtonConfiguration")]
    public class CTIButtonConfiguration
    {
        public CTIButtonConfiguration()
        {

        }
        /// <summary>
        /// List of buttons
        /// </summary>
        [XmlElement("Button")]
        public System.Collections.Generic.List<CTIButton> Buttons { get;set;}
    }

    /// <summary>
    /// Allows custom configuration of a single CTI Button
    /// </summary>
    public class CTIButton
    {
        /// <summary>
        /// the button id
        /// </summary>
        [XmlAttribute("ID")]      
        public string ID { get; set; }

        /// <summary>
        /// button type
        /// </summary>
        [XmlAttribute("type")]
        public XMLButtonType ButtonType { get; set; }

        /// <summary>
        /// Each value is a child element holding a value attribute, for example &lt;ButtonID
        /// value="..."/&gt;; a missing element leaves the property null.
        /// </summary>
        [XmlElement("ButtonID")]
        public XMLButtonAttributeStringValue ButtonID { get; set; }

        [XmlElement("LampID")]
        public XMLButtonAttributeStringValue LampID { get; set; }

        [XmlElement("Address")]
        public XMLButtonAttributeStringValue Address { get; set; }

        [XmlElement("Extension")]
        public XMLButtonAttributeStringValue Extension { get; set; }
        /// <summary>
        /// Read as a string rather than XMLButtonAttributeBooleanValue, so any text is accepted and
        /// a non-boolean value does not fail deserialisation.
        /// </summary>
        [XmlElement("ACD")]
        public XMLButtonAttributeStringValue ACDLine { get; set; }
        [XmlElement("Private")]
        public XMLButtonAttributeStringValue PrivateLine { get; set; }
        [XmlElement("Bridge")]
        public XMLButtonAttributeStringValue BridgeLine { get; set; }
    }

    public class XMLButtonAttributeStringValue
    {
        [XmlAttribute("value")]
        public string Value { get;set;}
    }

    /// <summary>
    /// Boolean form of the value element; XmlSerializer accepts only true, false, 1 or 0 here and
    /// rejects other text.
    /// </summary>
    public class XMLButtonAttributeBooleanValue
    {
        [XmlAttribute("value")]
        public bool Value { get; set; }
    }
}
