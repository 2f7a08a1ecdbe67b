/*
 * Builds a per-environment service name from the Guid in its default hyphenated form, and a
 * routing key made of a caller prefix, a dot and that same name.
 */
using System;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Utils
{
    public class DataFinderInstanceServiceHelper
    {
        public static string GetServiceName(Guid environmentId)
        {
            return string.Format("TDM_DataFinderInstanceService_{0}", environmentId);
        }

        public static string GetRoutingKey(string routingKeyPrefix, Guid environmentId)
        {
            return string.Format("{0}.TDM_DataFinderInstanceService_{1}", routingKeyPrefix, environmentId);
        }
    }
}
