using SoltaNor.Persistence;

namespace SoltaNor.Core
{
    /// <summary>
    /// Eine Datenstruktur, die die Konfigurationswerte der Plattform enthält.
    /// </summary>
    public interface IConfiguration : IStorable
    {
        /// <summary>
        /// Der Pfad des Plattform-Verzeichnisses.
        /// </summary>
        string SystemPath { get; }

        /// <summary>
        /// Der Pfad der Plattform-Einstellungen.
        /// </summary>
        string SettingsPath { get; }

        /// <summary>
        /// Der Pfad der System-Knoten-Bibliothek.
        /// </summary>
        string SystemNodeLibraryPath { get; }

        /// <summary>
        /// Der Pfad der System-Modul-Bibliothek.
        /// </summary>
        string SystemModuleLibraryPath { get; }

        /// <summary>
        /// Der Pfad der System-Vorlagen-Bibliothek.
        /// </summary>
        string SystemTemplateLibraryPath { get; }

        /// <summary>
        /// Der Pfad der Hilfe.
        /// </summary>
        string HelpPath { get; set; }

        /// <summary>
        /// Der Pfad der Skripte.
        /// </summary>
        string ScriptsPath { get; }

        /// <summary>
        /// Der Pfad des Arbeitsbereiches.
        /// </summary>
        string WorkspacePath { get; }

        /// <summary>
        /// Der Pfad der Arbeitsbereich-Knoten-Bibliothek.
        /// </summary>
        string WorkspaceNodeLibraryPath { get; set; }

        /// <summary>
        /// Der Pfad des Standard-Verzeichnisses für Projekt-Dokumente.
        /// </summary>
        string ProjectsPath { get; set; }

        /// <summary>
        /// Der Pfad der Arbeitsbereich-Modul-Bibliothek.
        /// </summary>
        string WorkspaceModuleLibraryPath { get; set; }

        /// <summary>
        /// Der Pfad der Arbeitsbereich-Vorlagen-Bibliothek.
        /// </summary>
        string WorkspaceTemplateLibraryPath { get; set; }

        /// <summary>
        /// Ein Wert, der anzeigt, ob ein Arbeitsbereich verwendet werden soll.
        /// </summary>
        bool HasWorkspace { get; }
    }
}
