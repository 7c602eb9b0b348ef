/*
 * Runs after the base install: works out the web application folder from this assembly's location,
 * checks and normalises the wrsrootpath and wrsexepath installer parameters, then writes them into
 * the FrameworkPath and EXELocation settings of that folder's web.config through
 * ReplaceValueElement. Each step is logged to Installation.log in the same folder, and any failure
 * is logged and rethrown so the install fails.
 */
namespace WRSRequestListener
{
	using System;
	using System.ComponentModel;
	using System.Configuration.Install;
	using System.Reflection ;
	using System.IO;
	using System.Collections;
	using System.Xml;
	
	/// <summary>
	/// Installer that writes the framework root path and service exe location into web.config.
	/// </summary>
	[RunInstaller(true)]
	public class RequestListenerInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Required designer variable
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

        public RequestListenerInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);
			Assembly assem = Assembly.GetExecutingAssembly();

			string location = assem.Location;

			// Each Remove cuts from the last backslash onward, so two calls drop the file name and
			// one folder, e.g. C:\app\bin\X.dll becomes C:\app.
			location = location.Remove(location.LastIndexOf("\\"), location.Length-location.LastIndexOf("\\"));
			location = location.Remove(location.LastIndexOf("\\"), location.Length-location.LastIndexOf("\\"));

			StreamWriter installlog = new StreamWriter(location+"\\Installation.log");
			installlog.AutoFlush = true;

			try
			{
				string rootpath = Context.Parameters["wrsrootpath"]?.Trim();

				string exepath = Context.Parameters["wrsexepath"]?.Trim();

				// Missing or whitespace-only parameters abort the install before web.config is
				// touched.
				if ( (rootpath == null || exepath == null) ||
					(rootpath.Length == 0 || exepath.Length==0) )
				{
					throw new InstallException("Root Path and/or Exe Path was blank");
				}

				// A path that already names the exe, in any case, is cut back to its folder so the
				// file name is not appended twice.
				if(exepath.ToLower().EndsWith("midalinwrsservice.exe"))
				{
					exepath = exepath.Remove(exepath.Length-"midalinwrsservice.exe".Length);
				}

				if(!rootpath.EndsWith("\\"))
				{
					rootpath = rootpath+"\\";
				}

				if(!exepath.EndsWith("\\"))
				{
					exepath = exepath+"\\";
				}

				exepath = exepath + "MidalinWRSService.exe";
				installlog.WriteLine("Starting Edit of the config file:" + rootpath +":"+ exepath);
				installlog.WriteLine("File info: "+location);

				string filename = location+"\\web.config";
				ReplaceValueElement(filename, "FrameworkPath", rootpath, installlog);
				ReplaceValueElement(filename, "EXELocation", exepath, installlog);
			}
			catch(Exception e)
			{
				installlog.WriteLine("Install Exception:"+e.Message+":"+e.StackTrace);
				throw;
			}
			finally
			{
				installlog.WriteLine("Ending edit of config file");
				installlog.Close();
			}
		}

		public void ReplaceValueElement(string filename, string key, string value, StreamWriter installlog)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);
			// Selects the value attribute of the appSettings add entry whose key matches; a
			// missing entry is only logged and the file is not saved.
			string queryString = "/configuration/appSettings/add[@key=\""+key+"\"]/@value";
			XmlNode valueNode = doc.SelectSingleNode(queryString);
			if(valueNode!=null)
			{
				installlog.WriteLine("Setting " + queryString + " to value:"+value);
				valueNode.Value= value ;
				doc.Save(filename) ;
			}
			else
			{
				installlog.WriteLine("Node "+queryString+" not found");
			}
		}
	}
}
