/*
 * Holds four public text fields with no logic; each stays null until assigned.
 */
using System;

namespace DalnoVik.GroupPolicy
{
    public class IfpSettings
    {
        public string Name;
        public string Version;
        public string Service;
        public string BindingInformation;
    }
}
