/*
 * Reacts to script add, rename and delete notifications by checking the arguments and then calling
 * the refresh delegate given by the caller. The table contents come from whatever that delegate
 * does, not from edits made here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB.Services;

namespace GALMEZA.TestExecutive.DB.Handlers
{
    public class ModelParameterManager : IModelParameterManager
    {
        /// <summary>
        /// Called once after each accepted notification. The constructor stores it without a null
        /// check, so a null delegate only fails at the first notification.
        /// </summary>
        private readonly Action _refreshTable;
        private readonly DataTable _table;
        private readonly TEDatabaseService _context;
        private readonly DataView _dataView;

        public ModelParameterManager(TEDatabaseService context, DataTable table, DataView dataView, Action refreshTable)
        {
            _context = context;
            _table = table;
            _dataView = dataView;
            _refreshTable = refreshTable;
        }

        public void OnScriptAdded(Script script)
        {
            if (script is null)
                throw new ArgumentNullException(nameof(script));

            _refreshTable();
        }

        public void OnScriptRenamed(Script script, string oldName)
        {
            if (script is null)
                throw new ArgumentNullException(nameof(script));

            // A rename needs a non-blank previous name, even though the refresh itself never reads
            // oldName.
            if (string.IsNullOrWhiteSpace(oldName))
                throw new ArgumentException($"'{nameof(oldName)}' cannot be null or whitespace.", nameof(oldName));

            _refreshTable();
        }

        //We can either remove the datarow which corresponds with the script or query the DB again and refresh the 
        //table.
        public void OnScriptsDeleted(IEnumerable<Script> scripts)
        {
            if (scripts is null)
                throw new ArgumentNullException(nameof(scripts));

            // An empty sequence, or one holding only nulls, triggers no refresh. For example,
            // [null, script] refreshes once, while [] or [null] does nothing.
            if (scripts.Any(s => s is not null))
            {
                _refreshTable();
            }
        }
    }
}
