/*
 * Runs a log service either as a Windows service or, when given a DEBUG or FILE argument, as a
 * console program. Main picks the mode. The service callbacks and console DEBUG mode both go
 * through Start and Stop. Start registers default class-factory bindings and then starts a
 * LogServiceView. FILE mode registers FileLoaderServer for ILogServer before starting.
 */
namespace EPiServer.Log.Service {
  using System;
  using System.ServiceProcess;
  using EPiServer.BaseLibrary;
  using EPiServer.Log.Core;
  using log4net;
  using log4net.Appender;
  using log4net.Repository;
  using log4net.Repository.Hierarchy;

  public class LogService : ServiceBase {
    const string START_MODE_DEBUG  = "debug";
    const string START_MODE_FILE   = "file";

    private static readonly ILog log = LogManager.GetLogger( typeof( LogService ) );

    private  System.ComponentModel.Container components;
    
    public LogService() {
      InitializeComponent();
    }

    private static void RunAsConsole( string[] args ) {
      // Callers must pass at least one argument; Main checks the length first.
      string startMode = args[0];

      // Comparing the lowered argument makes the switch case-insensitive, so "DEBUG" and "Debug"
      // both match.
      if ( startMode.ToLower().Equals( START_MODE_DEBUG ) ) {
        ConsoleAppender ca = new ConsoleAppender();
        ca.Layout          = new log4net.Layout.PatternLayout( "%m%n" );

        log4net.Config.BasicConfigurator.Configure( ca );

        Hierarchy h = (Hierarchy)LogManager.GetRepository();
        // Setting the root level to ALL lets Debug-level messages, such as the one in Start, reach
        // the console.
        h.Root.Level = h.LevelMap[ "ALL" ];

        log.Info( "EPiServer.LogService DEBUG mode" );
        log.Info( "To stop the DEBUG mode press the key 'q' followed by 'enter'" );
        log.Info( "" );

        Start();

        // Console.Read returns one character at a time, so any other input, including the enter
        // key, simply loops; an end of input (-1) stops as 'q' does.
        int key;
        while ( 'q' != ( key = Console.Read() ) && -1 != key ) {
        }

        Stop();

        return;
      }
      else if ( startMode.ToLower().Equals( START_MODE_FILE ) ) {
        ConsoleAppender ca = new ConsoleAppender();
        ca.Layout          = new log4net.Layout.PatternLayout( "%m%n" );

        log4net.Config.BasicConfigurator.Configure( ca );

        // FILE mode neither waits for a key nor calls Stop, and returns once lsv.Start returns.
        StartFileReader();

        return;
      }

      // Reached only for an argument other than debug or file, which Main never passes here.
      log.Error( "Not a valid command!"       + "\n" +
                 "Usage:EPiServer.Log.Service.exe <DEBUG|FILE>" );
    }

    static void Main( string[] args ) {
      // To run as a console-mode app, just pass the Debug or File switch.
      if ( 0 < args.Length ) {
        // Any other argument, unknown ones included, falls through to service mode.
        if ( args[0].ToLower().Equals( START_MODE_DEBUG ) ||
             args[0].ToLower().Equals( START_MODE_FILE ) ) {
          RunAsConsole( args );
          return;
        }
      }

      // To run as a windows service...
      ServiceBase[] ServicesToRun;
      ServicesToRun = new ServiceBase[] { new LogService() };
      Run( ServicesToRun );
    }

    private void InitializeComponent() {
      this.ServiceName = "EPiServerLogService";
    }

    protected override void Dispose( bool disposing ) {
      if ( disposing && null != components ) {
        components.Dispose();
      }

      base.Dispose( disposing );
    }

    private static void DefaultRegisterClasses() {
      try {
        ConfigurationHandler.Initialize();

        // Default data classes

        if ( !ClassFactory.IsRegistered( typeof( ILogServer ) ) ) {
          ClassFactory.RegisterClass( typeof( ILogServer ), typeof( UdpServer ) );
        }

        if ( !ClassFactory.IsRegistered( typeof( IMessage ) ) ) {
          ClassFactory.RegisterClass( typeof( IMessage ), typeof( Message ) );
        }
      }
      catch ( ClassFactoryException e ) {
        string errorMessage = 
          "Can not load classes, probably the config file"        +
          " 'EPiServer.Log.Service.exe.config' in the directory"  +
          " %PROGRAMFILES%\\EPiServer.LogService is missing.";

        log.Error( errorMessage, e );

        // The wrapped exception propagates out of Start, so the LogServiceView is never created or
        // started.
        throw new LogServiceException( errorMessage, e );
      }
    }

    private static void Start() {
      log.Debug( "11.13.3 Initialize Logservice" );
      DefaultRegisterClasses();

      log.Info( "11.13.4 Starting LogService" );
      LogServiceView lsv = new LogServiceView();
      lsv.Start();
    }

    private static void StartFileReader() {
      log.Debug( "11.13.3 Initialize Logservice" );
      DefaultRegisterClasses();
      // This registers without the IsRegistered check, after DefaultRegisterClasses may already
      // have bound UdpServer.
      ClassFactory.RegisterClass( typeof( ILogServer ), typeof( FileLoaderServer ) );

      log.Info( "11.13.4 Starting Logservice" );
      LogServiceView lsv = new LogServiceView();
      lsv.Start();
    }

    /// <summary>
    /// The start arguments are ignored; service mode always uses the default bindings.
    /// </summary>
    protected override void OnStart( string[] args ) {
      Start();
    }

    private static void Stop() {
      log.Info( "11.13.4 Stopping Logservice" );
      // Stop works on a new LogServiceView, not the instance that Start created.
      LogServiceView lsv = new LogServiceView();
      lsv.Stop();
    }

    protected override void OnStop() {
      Stop();
    }
  }
}
