/*
 * Reads the current process's private bytes and CPU use, plus machine-wide idle CPU time, from
 * Windows performance counters. The constructor first finds this process's Process instance name.
 * It tries the bare process name and then the name with its ID appended, and checks each against
 * the ID Process counter. If neither matches, it scans every Process instance by ID. Once a name
 * is found, it creates the three counters separately and marks itself initialized. All properties
 * read through one getter. That getter returns 0 when the object is uninitialized, the counter is
 * missing or a read fails, and it caps error logging per counter. Dispose releases the counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using Log = WorkSpacesClient.Common.Infrastructure.Diagnostics.Log;

namespace WorkSpacesClient.Windows.Infrastructure.Diagnostics
{
    /// <summary>
    /// Provides performance counter monitoring for a specific process.
    /// 
    /// NOTE: Performance counters might not be available on environments where
    /// Performance Counters are disabled. To resolve this issue, run
    /// 'lodctr /r' in a console to reset performance counter definitions.
    /// More info: https://learn.microsoft.com/en-us/troubleshoot/developer/visualstudio/troubleshoot-and-repair-performance-counters
    /// </summary>
    public sealed class PerformanceCounter : IPerformanceCounter
    {
        // Counter keys as constants for better readability and maintainability
        private const string PrivateBytesCounterName = "PrivateBytes";
        private const string ProcessorTimeCounterName = "ProcessorTime";
        private const string IdleProcessorTimeCounterName = "IdleProcessorTime";
        
        // Error handling
        private readonly Dictionary<string, int> errorCounts;
        /// <summary>
        /// Each counter key logs at most this many read errors. Later failures still return 0 but
        /// log nothing.
        /// </summary>
        private const int MaxErrorLogs = 5;
        
        /// <summary>
        /// Holds only the counters whose construction succeeded, keyed by the name constants. The
        /// getter checks ContainsKey before each read.
        /// </summary>
        private readonly Dictionary<string, System.Diagnostics.PerformanceCounter> counters;
        /// <summary>
        /// Set only after an instance name was found and counter creation ran. It stays false if
        /// the lookup threw, and then every property returns 0.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// The Process category instance matched to this process by ID, or null when none matched.
        /// </summary>
        private string instanceName;
        public PerformanceCounter()
        {
            counters = new Dictionary<string, System.Diagnostics.PerformanceCounter>();
            // Pre-seeded with a zero for every counter key, so the getter can index and increment
            // without checking for a missing key.
            errorCounts = new Dictionary<string, int>
            {
                { PrivateBytesCounterName, 0 },
                { ProcessorTimeCounterName, 0 },
                { IdleProcessorTimeCounterName, 0 }
            };
            
            // Any exception from the instance lookup is logged and swallowed. Construction
            // therefore completes and the object reports zeros.
            try
            {
                instanceName = GetProcessInstanceName();
                if (instanceName != null)
                {
                    Log.Info($"Using performance counter instance name: {instanceName}");
                    InitializeCounters();
                    isInitialized = true;
                }
                else
                {
                    Log.Error("Could not find valid performance counter instance name");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error initializing performance counters. To resolve, run 'lodctr /r' in a console. Error: {ex.Message}");
            }
        }
        
        private void InitializeCounters()
        {
            try
            {
                // Create all counters in a single method to keep initialization logic centralized
                CreateCounter(ProcessorTimeCounterName, "Process", "% Processor Time", instanceName);
                CreateCounter(PrivateBytesCounterName, "Process", "Private Bytes", instanceName);
                // Idle time comes from the machine-wide Processor category's _Total instance, not
                // from this process.
                CreateCounter(IdleProcessorTimeCounterName, "Processor", "% Idle Time", "_Total");
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to initialize one or more performance counters: {ex.Message}");
            }
        }
        
        private void CreateCounter(string counterKey, string categoryName, string counterName, string instanceName)
        {
            try
            {
                // Opened read-only. If creation throws, the key is left out of the dictionary, and
                // its property returns 0 from then on.
                counters[counterKey] = new System.Diagnostics.PerformanceCounter(categoryName, counterName, instanceName, true);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to create counter {counterKey}: {ex.Message}");
            }
        }
        
        private string GetProcessInstanceName()
        {
            // Get the current process info once and reuse it
            var currentProcess = Process.GetCurrentProcess();
            var processName = currentProcess.ProcessName;
            var processId = currentProcess.Id;
            
            Log.Debug($"Finding performance counter instance name for process: {processName} (ID: {processId})");
            
            // First, try common variations of the process name
            string[] instanceVariations = { processName, processName + "_" + processId };
            
            // Example: for a process named app with ID 4120, this tries "app" first and then
            // "app_4120".
            foreach (var instanceName in instanceVariations)
            {
                if (TryValidateInstanceName(instanceName, "Process", "% Processor Time"))
                {
                    // the bare name may be another process of the same executable
                    using var idCounter = new System.Diagnostics.PerformanceCounter("Process", "ID Process", instanceName, readOnly: true);
                    // The instance must report this process's ID; otherwise the next variation,
                    // and then the full scan, is tried. If creating or reading this ID counter
                    // throws, the exception goes to the constructor's catch and no scan runs.
                    if ((int)idCounter.NextValue() == processId)
                    {
                        return instanceName;
                    }
                }
            }
            
            // If name-based approach fails, try enumerating instances by process ID
            return FindInstanceNameByProcessId(processId);
        }
        
        /// <summary>
        /// Returns true only if a read-only counter for this category, counter and instance can be
        /// created and read once. Any exception yields false and is logged at debug level.
        /// </summary>
        private bool TryValidateInstanceName(string instanceName, string categoryName, string counterName)
        {
            try
            {
                Log.Debug($"Attempting to create performance counter with instance name: {instanceName}");
                
                // Create a test counter to verify the instance name works
                using (var testCounter = new System.Diagnostics.PerformanceCounter(categoryName, counterName, instanceName, readOnly: true))
                {
                    testCounter.NextValue();  // Test reading a value
                }
                
                Log.Info($"Successfully found working instance name: {instanceName}");
                return true;
            }
            catch (Exception ex)
            {
                Log.Debug($"Failed to create counter with instance name {instanceName}: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// Fallback that reads ID Process for every Process instance and returns the first instance
        /// whose value equals processId. An error on one instance skips just that instance, and an
        /// enumeration error ends the search. Null means no match.
        /// </summary>
        private string FindInstanceNameByProcessId(int processId)
        {
            try
            {
                Log.Debug("Attempting to find instance by enumerating all processes");
                var category = new PerformanceCounterCategory("Process");
                var instanceNames = category.GetInstanceNames();
                
                foreach (var instance in instanceNames)
                {
                    try
                    {
                        using (var idCounter = new System.Diagnostics.PerformanceCounter("Process", "ID Process", instance, readOnly: true))
                        {
                            // The counter yields a float; casting it to int gives the process ID
                            // that is compared.
                            int currentProcessId = (int)idCounter.NextValue();
                            if (currentProcessId == processId)
                            {
                                Log.Info($"Found matching instance by process ID: {instance}");
                                return instance;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug($"Error checking instance {instance}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error enumerating performance counter instances: {ex.Message}");
            }
            
            Log.Error("Could not find valid performance counter instance name");
            return null;
        }
        
        /// <summary>
        /// Generic method to retrieve counter values with standardized error handling
        /// </summary>
        private float GetCounterValue(string counterKey, string errorMessage, Func<float, float> valueTransform = null)
        {
            // Check if the system is initialized and has the counter
            if (!isInitialized || !counters.ContainsKey(counterKey))
                return 0;
                
            try
            {
                // For rate counters such as % Processor Time, NextValue is computed from two
                // samples, so the first read after creation can be 0.
                float value = counters[counterKey].NextValue();
                
                // Apply any transformation to the value if specified
                return valueTransform != null ? valueTransform(value) : value;
            }
            catch (Exception ex)
            {
                // Limit error logging to prevent flooding logs
                if (errorCounts[counterKey] < MaxErrorLogs)
                {
                    // Indexing is safe because the getter is called only with the three pre-seeded
                    // keys.
                    Log.Error($"{errorMessage}: {ex.Message}");
                    errorCounts[counterKey]++;
                }
                return 0;
            }
        }

        /// <summary>
        /// Private bytes of this process, in raw bytes, or 0 when the value is unavailable.
        /// </summary>
        public float PrivateByte =>
            GetCounterValue(PrivateBytesCounterName, "Error reading Private Bytes");

        /// <summary>
        /// A process's % Processor Time counts up to 100 per core, so dividing by ProcessorCount
        /// scales it to whole-machine percent. For example, 150 on 4 cores gives 37.5, rounded to
        /// two decimals.
        /// </summary>
        public float ProcessorTime =>
            GetCounterValue(ProcessorTimeCounterName, "Error reading Processor Time",
                value => (float)Math.Round((value / Environment.ProcessorCount), 2));

        /// <summary>
        /// Percent idle time across all processors, read from the _Total instance without any
        /// transform.
        /// </summary>
        public float IdleProcessorTime =>
            GetCounterValue(IdleProcessorTimeCounterName, "Error reading Idle Processor Time");

        /// <summary>
        /// Disposes each created counter, logging rather than throwing on failure. It then empties
        /// the dictionary, so later reads fail the ContainsKey check and return 0.
        /// </summary>
        public void Dispose()
        {
            // Dispose all counters
            foreach (var counter in counters.Values)
            {
                try
                {
                    counter?.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error($"Error disposing performance counter: {ex.Message}");
                }
            }
            
            counters.Clear();
        }
    }
}
