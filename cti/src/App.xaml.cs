using System;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Windows;
using log4net;

namespace cti
{
    /// <summary>
    /// Entry point: log4net from log4net.config, the SQLite EF6 provider, the two resource
    /// databases beside the exe (made from the db\*.sql files when missing), then the main window.
    /// All of it runs before anything touches Tools.Inst, which opens the databases.
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(App));

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Relative paths (log4net.config in MqttMcms, ringers) are read beside the exe, also
            // when Windows starts the program at login from another folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            log4net.Config.XmlConfigurator.Configure(new FileInfo("log4net.config"));
            DbConfiguration.SetConfiguration(new SQLiteConfiguration());
            create_data_base("DataBaseSQLite");
            create_data_base("mainEntities");
            log.Info("(App::OnStartup) Start of the program");
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        /// <summary>
        /// Builds name.db from every db\name*.sql, applied in the order of their names (name.sql
        /// first, then name.part.sql). A database that exists is kept as it is.
        /// </summary>
        private static void create_data_base(string name)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".db");
            if (File.Exists(file))
                return;
            log.Info("(App::create_data_base) Creation of " + file);
            using (SQLiteConnection connection = new SQLiteConnection("data source=" + file))
            {
                connection.Open();
                foreach (string sql in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db"), name + "*.sql")
                    .OrderBy(path => Path.GetFileNameWithoutExtension(path), StringComparer.Ordinal))
                {
                    using (SQLiteCommand command = new SQLiteCommand(File.ReadAllText(sql), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Registers System.Data.SQLite for EF6 in code (.NET reads no DbProviderFactories from
    /// App.config): the EntityClient connection strings of App.config name System.Data.SQLite.EF6.
    /// </summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            DbProviderServices services = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
        }
    }
}
