/*
 * Runs a tray application that hosts a REST service. RunProgram logs startup and hooks a global
 * exception handler. It then reads the service URL from configuration and opens a WebServiceHost
 * whose WebHttpBinding endpoint answers in JSON. Only when the host opens does it show the tray
 * icon with that URL and enter the message loop. Any failure while setting up the host is logged
 * and ends the program. The loop runs until the Exit menu item calls Application.Exit, after which
 * the icon is disposed.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using NLog;
using RadioHubCommon;
using LorrolixNetUtil;

namespace RadioHubTrayApp
{
    internal class Program
    {
        /// <summary>
        /// A logger named after this class, shared by all members.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Windows Forms message boxes and menus need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any control is created, which is why it comes first in Main.
            Application.SetCompatibleTextRenderingDefault(false);
            
            var p = new Program();
            p.RunProgram();
        }

        void RunProgram()
        {
            LogStartup();

            // Set from the configuration below; the program ends there if reading it fails.
            var baseAddress = "";

            // Register wildcard exceptions handler
            WildcardExceptionHandler.RegisterWildcardHandlers();
            // Unhandled exceptions reported by the wildcard handler arrive here to be logged.
            WildcardExceptionHandler.AppExceptionEvent += WildcardExceptionHandler_AppExceptionEvent;

            // Step 1 Create a URI to serve as the base address.

            try
            {
                baseAddress = ConfigMgr.GetRequiredString("MyServiceUrl");

                // A string that is not an absolute URI throws here, and the catch below handles it
                // like any other setup failure.
                var address = new Uri(baseAddress);

                // Step 2 Create a ServiceHost instance
                var selfHost = new WebServiceHost(typeof(RadioHubService), new Uri[] { address });

                // Step 3 Add a service endpoint.
                ServiceEndpoint ep = selfHost.AddServiceEndpoint(typeof(IRadioHubService), new WebHttpBinding(), "");

                // Step 4 Enable metadata exchange. - not really need for REST
                var smb = new ServiceMetadataBehavior() {HttpGetEnabled = true};
                // HttpGetEnabled publishes service metadata through HTTP GET at the base address.
                selfHost.Description.Behaviors.Add(smb);

                // Enable auto-JSON responses
                var webHttpBehavior = new WebHttpBehavior();
                // WebHttpBehavior answers in XML unless told otherwise, so this makes JSON the
                // default for operations that set no format of their own.
                webHttpBehavior.DefaultOutgoingResponseFormat = WebMessageFormat.Json;
                // Register the behavior in this endpoint
                ep.Behaviors.Add(webHttpBehavior);

                // Step 5 Start the service.
                logger.Info("Host listening at {0}", baseAddress);
                // Open binds the address and can throw access denied for accounts lacking a URL
                // reservation.
                selfHost.Open();
            }
            catch (Exception exc)
            {
                logger.Error("Exception (RunProgram): " + exc);
                logger.Error("Did you forget to reserve the URL for non-administrator accounts? Try netsh http add urlacl url=http://+:4321/RadioHub user=BUILTIN\\Users");
                Application.Exit();
                // Exit is ignored before a message loop runs, so leave before Application.Run.
                return;
            }

            // Disposing after Run returns removes the NotifyIcon, so no stale icon stays in the
            // tray.
            using (var icon = new RadioHubIcon())
            {
                icon.Display(baseAddress);
                // With no form given, Run keeps going until Application.Exit is called.
                Application.Run();
            }
        }

        private void LogStartup()
        {
            var asm = Assembly.GetExecutingAssembly();
            var name = asm.GetName();
            // CodeBase gives the assembly location as a file URI.
            var msg = $"Program starting, version={name.Version}, path={name.CodeBase}";
            logger.Info(msg);
        }

        private void WildcardExceptionHandler_AppExceptionEvent(string method, Exception exc, UnhandledExceptionEventArgs args)
        {
            if (exc != null)
            {
                logger.Error("Exception (Wildcard):  " + exc);
            }

            // This builds "Exception (Wildcard): method: exc: args", leaving out each null part.
            // Since the block above also logs the exception, a non-null exception is written
            // twice.
            var sb = new StringBuilder();
            sb.AppendFormat("Exception (Wildcard): {0}", method);
            if (exc != null)
            {
                sb.AppendFormat(": {0}", exc);
            }

            if (args != null)
            {
                sb.AppendFormat(": {0}", MakeString(args));
            }

            logger.Error("Exception: " + sb);
        }

        private static string MakeString(object ob)
        {
            return ob != null ? ob.ToString() : "[NULL]";
        }

    }
}
