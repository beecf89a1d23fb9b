// Stand-in for the Windows service control manager behind System.ServiceProcess.ServiceController,
// which Mono does not implement; not the real one. It provides the members the CLI's service
// commands call, in the same namespace, under its own assembly name. The installed services and
// their states are lines "Name State [PendingUntil]" in ServiceProcess.txt in the temp folder:
// Start, Stop and Continue write the pending state with the time it ends, and whoever reads the
// file after that time sees the final state. A pending state without a time stays pending.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped,
        StartPending,
        StopPending,
        Running,
        ContinuePending,
        PausePending,
        Paused,
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        private static readonly TimeSpan PendingTime = TimeSpan.FromSeconds(1);
        private ServiceControllerStatus? status;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        private static string StateFile
        {
            get { return Path.Combine(Path.GetTempPath(), "ServiceProcess.txt"); }
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                {
                    status = ReadStatus();
                }

                return status.Value;
            }
        }

        public static ServiceController[] GetServices()
        {
            return ReadLines().Select(fields => new ServiceController(fields[0])).ToArray();
        }

        public void Refresh()
        {
            status = null;
        }

        public void Start()
        {
            Change("start", ServiceControllerStatus.StartPending, ServiceControllerStatus.Stopped);
        }

        public void Stop()
        {
            Change("stop", ServiceControllerStatus.StopPending, ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
        }

        public void Continue()
        {
            Change("continue", ServiceControllerStatus.ContinuePending, ServiceControllerStatus.Paused);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow + timeout;
            Refresh();
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= deadline)
                {
                    throw new TimeoutException("Service " + ServiceName + " did not reach " + desiredStatus + " in time.");
                }

                Thread.Sleep(250);
                Refresh();
            }
        }

        public void Dispose()
        {
        }

        private static List<string[]> ReadLines()
        {
            if (!File.Exists(StateFile))
            {
                return new List<string[]>();
            }

            return File.ReadAllLines(StateFile)
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length > 0)
                .ToList();
        }

        private string[] FindLine(List<string[]> lines)
        {
            string[] fields = lines.FirstOrDefault(f => string.Equals(f[0], ServiceName, StringComparison.OrdinalIgnoreCase));
            if (fields == null || fields.Length < 2)
            {
                throw new InvalidOperationException("Service " + ServiceName + " was not found in " + StateFile + ".");
            }

            return fields;
        }

        private ServiceControllerStatus ReadStatus()
        {
            return StatusOf(FindLine(ReadLines()));
        }

        private static ServiceControllerStatus StatusOf(string[] fields)
        {
            ServiceControllerStatus current = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), fields[1], true);
            if (fields.Length < 3
                || DateTime.UtcNow < DateTime.Parse(fields[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind))
            {
                return current;
            }

            switch (current)
            {
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.ContinuePending:
                    return ServiceControllerStatus.Running;
                case ServiceControllerStatus.StopPending:
                    return ServiceControllerStatus.Stopped;
                case ServiceControllerStatus.PausePending:
                    return ServiceControllerStatus.Paused;
                default:
                    return current;
            }
        }

        private void Change(string action, ServiceControllerStatus pending, params ServiceControllerStatus[] from)
        {
            List<string[]> lines = ReadLines();
            string[] fields = FindLine(lines);
            ServiceControllerStatus current = StatusOf(fields);
            if (!from.Contains(current))
            {
                throw new InvalidOperationException("Cannot " + action + " service " + ServiceName + " while it is " + current + ".");
            }

            lines[lines.IndexOf(fields)] = new[]
            {
                fields[0], pending.ToString(), (DateTime.UtcNow + PendingTime).ToString("o", CultureInfo.InvariantCulture),
            };
            File.WriteAllLines(StateFile, lines.Select(f => string.Join(" ", f)));
        }
    }
}
