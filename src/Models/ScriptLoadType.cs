namespace GALMEZA.TestExecutive.Models
{
    /// <summary>
    /// List of types used to load a script.
    /// </summary>
    public enum ScriptLoadType
    {
        /// <summary>
        /// Used when the script validates in a simple format and always update its content, such as states (see <see cref="Script.IsState"/>), methods configuration steps and sub-scripts.
        /// In this format, <see cref="Script.Steps"/> is populated with all childs, and <see cref="Step.SubScript"/>, <see cref="Step.Method"/>, <see cref="Step.State"/>, recursive navigational properties of children are populated as well.
        /// </summary>
        Simple = 0,

        /// <summary>
        /// Used to load a script for edit in the <see cref="GALMEZA.TestExecutive.ScriptEditor"/>.
        /// </summary>
        /// <remarks>
        /// Only children with order (<see cref="Step.Sequence"/>) equal to 0 of the first script level are loaded in <see cref="Script.Steps"/>.
        /// Descendants <see cref="Step.Scripts"/> are loaded named <see cref="Script.ScriptDescendantSteps"/>. <see cref="Step.SubScript"/> property of all these descendant steps are also loaded.
        /// However, any non simple scripts that are descendants of these descendants and has order equals to 0 in each sequence are not loaded, the same of navigational properties <see cref="Step.Method"/>, <see cref="Step.State"/>, and its recursive properties.
        /// </remarks>
        Edit = 1,

        /// <summary>
        /// Used to load a script for the <see cref="GALMEZA.TestExecutive.Runner"/>.
        /// </summary>
        /// <remarks>
        /// Only children with order (<see cref="Step.Sequence"/>) equal to 0 of the first script level are loaded in <see cref="Script.Steps"/>.
        /// Since states, method configurations and sub-scripts don't generate results, these sequential zero descendants are always loaded as <see cref="Step"/> navigational properties  <see cref="Step.SubScript"/>, <see cref="Step.Method"/>, <see cref="Step.State"/> regardless of its sequence.
        /// Descendants <see cref="Step.Scripts"/> are also loaded named <see cref="Script.ScriptDescendantSteps"/>.
        /// However, any non simple scripts that are descendants of these descendants and has order equals to 0 in each sequence are not loaded, the same of navigational properties <see cref="Step.Method"/>, <see cref="Step.State"/> and its recursive properties.
        /// </remarks>
        Run = 2
    }
}
