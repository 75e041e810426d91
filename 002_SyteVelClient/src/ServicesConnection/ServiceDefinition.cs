/*
 * Carries runtime details of a service; Service excludes it from both LiteDB and JSON. Arguments
 * starts as an empty string and every other member starts as null.
 */
using System;

namespace SyteVel.Client.ServicesConnection
{
    public class ServiceDefinition
    {
        public string ServiceName { get; set; } = null;
        public string Arguments { get; set; } = string.Empty;
        public string ViewName { get; set; } = null;
        public Type ServiceClass { get; set; } = null;
        public string ServiceDependencyName { get; set; } = null;
        public string ExeServicePath { get; set; } = null;
        public string Options { get; set; } = null;

    }
}
