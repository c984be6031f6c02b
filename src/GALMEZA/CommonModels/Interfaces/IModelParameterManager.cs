/*
 * Notifications sent when scripts are added, renamed or deleted. Deletions arrive together as one
 * batch.
 */
using GALMEZA.TestExecutive.DB;
using System.Collections.Generic;

namespace GALMEZA.CommonModels.Interfaces
{
    public interface IModelParameterManager
    {
        void OnScriptAdded(Script script);
        void OnScriptsDeleted(IEnumerable<Script> scripts);
        void OnScriptRenamed(Script script, string oldName);
    }
}
