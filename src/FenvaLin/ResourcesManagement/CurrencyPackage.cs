/*
 * Holds the display and purchase data for an in-app currency package, plus an Action callback, on
 * top of IAPPackage.
 */
using System;

namespace FenvaLin.ResourcesManagement
{
    public class CurrencyPackage : Belvinia.Entities.IAPPackage
    {
        public int Value;
        public string Name;
        public string Price;
        public string PackageId;
        public Action Callback;
        public String ImageName;
        public String ImageBundle;
    }
}
