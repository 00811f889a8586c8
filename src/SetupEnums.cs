/*
 * Names setup operations and the possible relations to an existing installation.
 */
namespace Gesher.Setup;

public enum SetupAction
{
    Install,
    Update,
    Reinstall,
    InstallOlder,
    Repair,
    Uninstall,
}

public enum InstallRelation
{
    NotInstalled,
    Same,
    Newer,
    Older,
}
