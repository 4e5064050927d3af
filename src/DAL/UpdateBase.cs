/*
 * Runs each upgrade step in the executing assembly that is not yet recorded, lowest VersionNumber
 * first. RunMigrations finds subclasses of UpdateBase by reflection and creates each one. It keeps
 * those numbered above the last recorded version, then calls Run on each and records its version.
 */
using Caracterizacao.ObjectPersister;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Interfaces.BdItemAndDbObject;
using InovarMais.Core.Shared;
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Caracterizacao.DAL
{
    internal abstract class UpdateBase
    {

        protected static VersionedHistoryRegistry VersionRegistry = new VersionedHistoryRegistry("Gestor de questionarios");

        internal static void RunMigrations()
        {
            // The steps read the data store with SQL, so it is created, with the older table's
            // rows copied in, before they run.
            Persister.CreateDataStore();

            var last = VersionRegistry.GetLastVersion();

            if (last == null)
            {
                // With no recorded history, a new History is compared against, so steps are
                // filtered by its default Version.
                last = new VersionedHistoryRegistry.History();
            }

            var assembly = Assembly.GetExecutingAssembly();

            var baseType = typeof(UpdateBase);

            foreach (var item in assembly
                                       .GetTypes()
                                       .Where(t => t != baseType && baseType.IsAssignableFrom(t))
                                       .Select(t => (UpdateBase)Activator.CreateInstance(t))
                                       .Where(m => m.VersionNumber > last.Version)
                                       .OrderBy(m => m.VersionNumber)
                                       .ToList())
            {
                // Run comes before the step is recorded. If it throws, the loop stops and that
                // step and later ones run again on the next call.
                item.Run();

                VersionRegistry.CreateVersion(item.Description, item.VersionNumber, "Inovar +AZ");
            }
        }

        /// <summary>
        /// Activator.CreateInstance needs each subclass to have a parameterless constructor.
        /// </summary>
        protected UpdateBase()
        {
        }

        protected abstract string Description { get; }

        protected abstract int VersionNumber { get; }

        protected abstract void Run();


    }
}
