/*
 * Makes sure the model parameter table exists when the service is built, then keeps a list of
 * registered handlers and passes script add, rename and delete events on to them. Each event
 * method calls every handler in turn, collects any exceptions, and throws them together as one
 * AggregateException after the loop. The async methods contain no await, so they run to completion
 * before returning, and any exception they throw is stored in the returned Task.
 */
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.Extensions;
using GALMEZA.Utilities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace GALMEZA.TestExecutive.DB.Services
{
    public class ModelParameterService
    {
        public List<CommonModels.Interfaces.IModelParameterManager> ModelParameterManagers { get; private set; }
        public ModelParameterService()
        {
            // The table check runs before the handler list is created and uses its own database
            // service, which is disposed when the check ends.
            CheckTable();
            ModelParameterManagers = new();
            
        }

        /// <summary>
        /// If the lookup returns a table, nothing is changed, so building the service many times
        /// creates the table only once.
        /// </summary>
        private static void CheckTable()
        {
            using (var database = new TEDatabaseService())
            {
                //Check to see if the model parameter table exists
                if (database.GetModelParameterTable() is not null)
                    return;

                //Create the model parameter table
                database.CreateModelParameterTable();
                database.SaveChanges();
            }
        }

        public void AddHandler(CommonModels.Interfaces.IModelParameterManager handler)
        {
            // Contains compares handlers by Equals, so a handler that is already registered is not
            // added a second time.
            if (ModelParameterManagers.Contains(handler))
                return;
            ModelParameterManagers.Add(handler);
        }

        public void RemoveHandler(CommonModels.Interfaces.IModelParameterManager handler)
        {
            // Removing a handler that was never added does nothing.
            if (!ModelParameterManagers.Contains(handler))
                return;
            ModelParameterManagers.Remove(handler);
        }

        public async Task AddScript(Script script)
        {
            if (script == null)
                throw new ArgumentNullException(nameof(script));
            // Each handler is told even when an earlier one throws; their errors reach the caller
            // together afterwards.
            var errors = new List<Exception>();
            // Handlers are told one at a time, in the order they were added.
            foreach (var handler in ModelParameterManagers)
            {
                try
                {
                    handler.OnScriptAdded(script);
                }
                catch (Exception e)
                {
                    errors.Add(e);
                }
            }
            // For example, with three handlers where only the second throws, the first and third
            // still run and the AggregateException holds one inner exception.
            if (errors.Count > 0)
                throw new AggregateException(errors);
        }

        public async Task Rename(Script script, string oldName)
        {
            if (script is null)
                throw new ArgumentNullException(nameof(script));
            // An empty old name is rejected as well as a null one.
            if (string.IsNullOrEmpty(oldName))
                throw new ArgumentException($"'{nameof(oldName)}' cannot be null or empty.", nameof(oldName));

            var errors = new List<Exception>();
            foreach (var handler in ModelParameterManagers)
            {
                try
                {
                    handler.OnScriptRenamed(script, oldName);
                }
                catch (Exception e)
                {
                    errors.Add(e);
                }
            }
            if (errors.Count > 0)
                throw new AggregateException(errors);
        }


        public async Task Delete(IEnumerable<Script> scripts)
        {
            var errors = new List<Exception>();
            foreach (var handler in ModelParameterManagers)
            {
                try
                {
                    // Every handler is given the same scripts sequence, which is not checked for
                    // null.
                    handler.OnScriptsDeleted(scripts);
                }
                catch (Exception e)
                {
                    errors.Add(e);
                }
            }
            if (errors.Count > 0)
                throw new AggregateException(errors);
        }
    }
}
