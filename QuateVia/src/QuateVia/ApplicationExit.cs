/*
 * Logs the exit, then asks Unity to quit the application.
 */
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Ends the application.
    /// </summary>
    public static class ApplicationExit
    {
        public static void Exit()
        {
            Debug.Log("Exiting application");
            Application.Quit();
        }
    }
}
