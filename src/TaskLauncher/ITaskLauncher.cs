/*
 * Launches a task by definition name, optionally overriding environment variables of one named
 * container. Both launch methods request a public IP unless told otherwise.
 */
using System.Collections.Generic;

namespace Dalrobex.Components.TaskLauncher
{
  public interface ITaskLauncher
  {
    void LaunchTask(string taskDefinitionName, bool publicIp = true);

    /// <summary>
    /// The environment overrides apply only to the container named by overrideContainerName.
    /// </summary>
    void LaunchTaskWithContainerOverrides(string taskDefinitionName,
                                          Dictionary<string, string> environmentOverrides,
                                          string overrideContainerName,
                                          bool publicIp = true);

    (bool ServiceHealth, string ErrorMessage) CheckServiceHealth();
  }
}
