/*
 * Selects how much of a script LoadScript brings in.
 */
namespace GALMEZA.TestExecutive.DB.Models;

public enum ScriptLoadType
{
    Simple,
    Edit,
    Run
}
