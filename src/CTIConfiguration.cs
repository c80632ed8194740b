using log4net;
using Renrodor.Connection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Galsatec.DataRepository.Domain.Services.Entities.Config;

namespace TorneLio
{
  /// <summary>
  /// Contains the configuration settings for the EvraLio that are needed 
  /// to run the client. The configuration settings are read from the App.Config.
  /// </summary>
  public class CTIConfiguration
  {
    /// <summary>
    /// Phone buttons loaded from the phone button configuration file.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static List<CTIButton> Buttons { get; private set; } = 
      new List<CTIButton>();

    /// <summary>
    /// The connection type for the CTI connection: 
    /// </summary>
    public static ConnectionTypes Connection_type { get; private set; }

    /// <summary>
    /// The dll filename for logging.
    /// </summary>
    public static string LoggingFileName { get; private set; } = 
      "EvraLio";

    /// <summary>
    /// System interface used for environment and directory access.
    /// </summary>
    private static IRenrodorSystemInterface systemInterface__ = 
      new RenrodorSystemInterface();

    /// <summary>
    /// The CTI integration server IP.
    /// </summary>
    public static string ServerIP { get; set; }

    /// <summary>
    /// The CTI integration server port.
    /// </summary>
    public static int ServerPort { get; set; }

    /// <summary>
    /// The timeout value.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static int Timeout { get; private set; }

    /// <summary>
    /// The Renrodor logging path.
    /// </summary>
    public static string LoggingPath { get; private set; }

    /// <summary>
    /// Phone extension to use for GetDeviceId
    /// </summary>
    public static string PhoneExtension { get; set; }

    /// <summary>
    /// The type of CTI integration to use. Note: mulitple integrations
    /// may use the same connection type.
    /// </summary>
    public static CTIInterfaceTypes CTIInterface { get; set; }

    /// <summary>
    /// The phone button configuration configuration file.
    /// </summary>
    public static string PhoneConfigLocation { get; set; }

    /// <summary>
    /// The phone extension to use e.g. TAPI Link name.
    /// </summary>
    public static string StationId { get; set; }

    /// <summary>
    /// URI configures in app config
    /// </summary>
    public static string ParkinglotURI { get; set; }

    /// <summary>
    /// Site name configured in app config
    /// </summary>
    public static string ParkinglotSiteName { get; set; }

    /// <summary>
    /// Retrieve extension configured in app config
    /// </summary>
    public static string RetrieveParkExtension { get; set; }

    /// <summary>
    /// DateTime format e.g. 'yyyy-MM-dd HH:mm:ss zz'
    /// </summary>
    public static string ParkDateTimeFormat { get; set; }

    /// <summary>
    /// Consult retrieved park call
    /// </summary>
    public static bool ConsultRetrieveParkedCall { get; set; }

    /// <summary>
    /// Every Setup method goes through this for folder lookup, variable expansion, directory
    /// creation and fail-fast, so replacing it changes all of those.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static IRenrodorSystemInterface SystemInterface
    {
      get { return systemInterface__; }
      set { systemInterface__ = value; }
    }

    /// <summary>
    /// Use the App.Config to set the logging name and path.
    /// </summary>
    public static void SetupLoggingProperties(string logNameKey, string logPathKey)
    {
      // A missing key keeps the current LoggingFileName, which starts as "EvraLio".
      if (System.Configuration.ConfigurationManager.AppSettings[logNameKey] != null)
      {
        // keep or change name for logging.
        LoggingFileName = System.Configuration.ConfigurationManager.AppSettings[logNameKey];
      }

      // configure logging.
      LoggingPath = System.Configuration.ConfigurationManager.
        AppSettings[logPathKey];
      // With no configured path, logs go to the "Renrodor" folder under the user's ApplicationData
      // folder. A configured path has its %VAR% references expanded first.
      if (String.IsNullOrEmpty(LoggingPath))
      {
        LoggingPath = Path.Combine(
          systemInterface__.EnvironmentGetFolderPath(
            Environment.SpecialFolder.ApplicationData), "Renrodor");
      }
      else
      {
        // Expand environment variables.
        LoggingPath = systemInterface__
          .EnvironmentExpandEnvironmentVariables(LoggingPath);
      }
      if (!systemInterface__.DirectoryExists(LoggingPath))
      {
        try
        {
          systemInterface__.CreateDirectory(LoggingPath);
        }
        catch (Exception x)
        {
          // This goes to the console because log4net is not configured yet at this point.
          Console.Out.WriteLine(string.Format("SetupLoggingProperties: Unable to " +
            "create directory '{0}' {1}={2}", LoggingPath, x.GetType().ToString(),
            x.Message));
        }
      }

      // log4net is configured only if the folder exists. LogPath and LogName are set before
      // Configure so the configuration it loads can read them.
      if (Directory.Exists(LoggingPath))
      {
        // setup/init logging
        log4net.GlobalContext.Properties["LogPath"] = LoggingPath;
        log4net.GlobalContext.Properties["LogName"] = LoggingFileName;
        log4net.Config.XmlConfigurator.Configure();
      }
    }

    private static readonly ILog log = LogManager.GetLogger(
      MethodBase.GetCurrentMethod().DeclaringType);

    public static void SetupParkinglot()
    {
      // This is set before the early return, so the value is true when no parking URI is
      // configured. It changes only if the setting parses as a boolean.
      ConsultRetrieveParkedCall = true;

      // Setup ParkinglotURI
      ParkinglotURI =
        System.Configuration.ConfigurationManager.AppSettings["ParkingLotURI"];
      // Without a URI, the site name, retrieve extension and date format settings below are not
      // read.
      if (String.IsNullOrEmpty(ParkinglotURI))
      {
        return;
      }
      if (ParkinglotURI.IndexOf("http") == -1 &&
          ParkinglotURI.IndexOf("https") == -1)
      {
        ParkinglotURI = String.Format("http://{0}", ParkinglotURI);
      }
      ParkinglotURI = ParkinglotURI.TrimEnd(new char[] { '/' });
      ParkinglotURI = ParkinglotURI.TrimEnd(new char[] { '\\' });
      ParkinglotURI = ParkinglotURI.Trim();
      // The service path is added only when it is absent, so a URL that already names the service
      // is kept as given.
      if (ParkinglotURI.IndexOf("/ConfigService/Configuration.svc") == -1)
      {
        ParkinglotURI += "/ConfigService/Configuration.svc";
      }
      log.Debug(String.Format("SetupParkinglot: ParkinglotURI='{0}'",
        ParkinglotURI));

      // Setup cnfg setting Url.
      var cnfgClientSettings =
        Galsatec.SettingsManager.GetSettings<ConfigClientSettings>(
          "cnfgClient");
      // The resolved URL overwrites the Url of the "cnfgClient" settings. If those settings are
      // not found, nothing is applied.
      if (cnfgClientSettings != null)
      {
        log.Debug(String.Format("SetupParkinglot: Update cnfgClient " +
          "URL='{0}'", ParkinglotURI));
        cnfgClientSettings.Url = ParkinglotURI;
        Galsatec.SettingsManager.ApplySettings<ConfigClientSettings>(
          "cnfgClient", cnfgClientSettings);
      }

      // Setup ParkinglotSite
      ParkinglotSiteName =
        System.Configuration.ConfigurationManager.AppSettings[
          "ParkingLotSiteName"];
      log.Debug(String.Format("SetupParkinglot: ParkinglotSiteName='{0}'",
        ParkinglotSiteName));

      RetrieveParkExtension =
        System.Configuration.ConfigurationManager.AppSettings[
          "DefaultExtensionToRetrievePark"];
      log.Debug(String.Format("SetupParkinglot: RetrieveParkExtension='{0}'",
        RetrieveParkExtension));

      ParkDateTimeFormat =
        System.Configuration.ConfigurationManager.AppSettings[
          "ParkDateTimeFormat"];
      log.Debug(String.Format("SetupParkinglot: ParkDateTimeFormat='{0}'",
        ParkDateTimeFormat));

      var str =
        System.Configuration.ConfigurationManager.AppSettings[
          "ConsultRetrieveParkedCall"];
      if(!String.IsNullOrEmpty(str))
      {
        // Text that is not a boolean leaves the value at true.
        if(Boolean.TryParse(str, out var result))
        {
          ConsultRetrieveParkedCall = result;
        }
      }
    }

    /// <summary>
    /// Setup the CTI connection info for the Renrodor CTI Integration Server
    /// from the App.Config.
    /// 
    /// If the server IP or port is not configured the client is shut down.
    /// </summary>
    public static void SetupCTIConnectionInfo()
    {
      // app settings
      if (!String.IsNullOrEmpty(
        System.Configuration.ConfigurationManager.AppSettings["ServerIP"]))
      {
        // The IP must be set before the port is read. A missing IP or port stops the process
        // through EnvironmentFailFast.
        ServerIP =
          System.Configuration.ConfigurationManager.AppSettings["ServerIP"];
        log.Debug(String.Format("SetupCTIConnectionInfo: ServerIP = '{0}'",
          ServerIP));

        if (!String.IsNullOrEmpty(
          System.Configuration.ConfigurationManager.AppSettings["ServerPort"]))
        {
          // A non-numeric port throws here. Under SetConfig that makes it return false.
          ServerPort = int.Parse(
            System.Configuration.ConfigurationManager.AppSettings["ServerPort"]);
          log.Debug(
            String.Format("SetupCTIConnectionInfo: ServerPort = {0}",
            ServerPort.ToString()));
        }
        else
        {
          log.Fatal("SetupCTIConnectionInfo: Port not configured. " +
            "Shutting down client.");
          systemInterface__.EnvironmentFailFast(
            "Undefined Server Port");
        }
      }
      else
      {
        log.Fatal("SetupCTIConnectionInfo: Server IP not configured. " +
          "Shutting down client.");
        systemInterface__.EnvironmentFailFast(
          "Undefined Server IP");
      }
    }

    /// <summary>
    /// Setup the CTI interface type to use on the CTI Integration Server.
    /// </summary>
    public static void SetupCTIInterfaceType(string integrationKey)
    {
      // A null or empty key throws instead of falling back to None.
      if (String.IsNullOrEmpty(integrationKey))
      {
        throw new ArgumentNullException("integration key");
      }

      // Parse the type.
      if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings[integrationKey]))
      {
        // Matching ignores case. A name that does not parse gives NotSupported, while a missing
        // setting gives None, so the two cases stay distinct.
        if (Enum.TryParse(System.Configuration.ConfigurationManager.AppSettings[integrationKey], true, 
          out CTIInterfaceTypes integration))
        { 
          CTIInterface = integration;
        }
        else
        {
          CTIInterface = CTIInterfaceTypes.NotSupported;
        }        
      }
      else
      {
        CTIInterface = CTIInterfaceTypes.None;
      }
      log.Debug(String.Format("SetupCTIInterfaceType: CTIInterface = {0}",
        CTIInterface.ToString()));
    }

    /// <summary>
    /// Setup the CTI connection type.
    /// </summary>
    public static void SetupConnectionType(string connectionTypeKey)
    {
      // Both a missing value and an unparsable value fall back to TSP_Renrodor.
      if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings[connectionTypeKey]))
      {
        if (Enum.TryParse(System.Configuration.ConfigurationManager.AppSettings[connectionTypeKey], 
          true, out ConnectionTypes connection_type))
        {
          Connection_type = connection_type;
        }
        else
        {
          Connection_type = ConnectionTypes.TSP_Renrodor;
        }
      }
      else
      {
        Connection_type = ConnectionTypes.TSP_Renrodor;
      }
      log.Debug(String.Format("SetupConnectionType: ConnectionType = {0}",
        Connection_type.ToString()));
    }

    /// <summary>
    /// Without MainExtension, PhoneExtension keeps whatever value it already had.
    /// </summary>
    public static void SetupExtension()
    {
      // get from app config
      if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["MainExtension"]))
      {
        PhoneExtension =
          System.Configuration.ConfigurationManager.AppSettings["MainExtension"];
        log.Debug(String.Format("SetupExtension: Main Extension = '{0}'",
          PhoneExtension));
      }
    }

    public static void SetupPhoneConfigurationFileLocation(string configKey)
    {
      // configure phone button configuration file
      if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings[configKey]))
      {
        PhoneConfigLocation =
          System.Configuration.ConfigurationManager.AppSettings[configKey];
        log.Debug(String.Format("SetupPhoneConfigurationFileLocation: Button " +
          "configuration file = '{0}'", PhoneConfigLocation));
      }
      else
      {
        // This relative path is resolved against the current working directory, not the
        // executable's folder.
        PhoneConfigLocation = "./PhoneButtonConfig.config";
        log.Warn(
          string.Format("SetupPhoneConfigurationFileLocation: No Phone Config " +
            "loaded using current directory to look for phone configuration " +
            "file use default = '{0}'", PhoneConfigLocation));
      }
    }

    /// <summary>
    /// Setup the CTI interface using the configuration settings found in the
    /// App.Config file.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static bool SetConfig(out string errmsg)
    {
      // Logging is set up first so the later steps log through the configured appenders. The first
      // exception skips the remaining steps, fills errmsg and returns false.
      errmsg = string.Empty;
      try
      {
        SetupLoggingProperties("LogName", "LogPath");

        log.Debug("SetConfig: Setting up configuration...");

        SetupCTIConnectionInfo();

        SetupCTIInterfaceType("Integration");

        SetupConnectionType("ConnectionType");

        SetupExtension();

        // configure phone type
        SetupPhoneConfigurationFileLocation("PhoneConfigFileLocation");

        // configure parkinglot
        SetupParkinglot();

        return true;
      }
      catch (Exception x)
      {
        errmsg = string.Format("{0} = {1}",
          x.GetType().ToString(), x.Message);
        log.Error(x.ToString());
      }
      return false;
    }

    /// <summary>
    /// Load the XML phone button configuration file.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static List<CTIButton> LoadButtons()
    {
      // Any failure is logged and the previous Buttons list is returned, which starts out empty.
      try
      {
        // Load button configuration from file.
        XmlSerializer buttonSer_;            // Serializer for the buttons.
        FileStream   fs;                   // File contain serialized buttons.

        // Create an XmlSerializer for type CTIButtonConfiguration.
        buttonSer_ = new XmlSerializer(typeof(CTIButtonConfiguration));

        // Deserialize the CTIButtonConfiguration stored in the
        // phone configuration file.
        fs = new FileStream(PhoneConfigLocation, FileMode.Open, FileAccess.Read);
        CTIButtonConfiguration config =
           (CTIButtonConfiguration)buttonSer_.Deserialize(fs);
        fs.Close();
        Buttons = config.Buttons;
      }
      catch (Exception x)
      {
        log.Error(string.Format("LoadButtons: {0} = {1}",
          x.GetType().ToString(), x.Message));
      }
      return Buttons;
    }
  }
}
