/*
 * Wraps one raw item of a DEP device and loads its reports on first use. ZH() runs LoadReports
 * through the owning device's PA, which supplies a handle. LoadReports turns each collection into
 * an XFP and fills that XFP's kt with MKP items. The result is cached, and every caller gets a
 * copy of the array.
 */
using System;
using System.Collections.Generic;

namespace A
{
    internal sealed class UVP : NVP
    {
        internal JOO.UPO db;
        private XFP[] reports;
        private DEP device;
        private object syncRoot;

        public UVP(DEP device, JOO.UPO deviceItem)
        {
            this.device = device;
            this.db = deviceItem;
            this.syncRoot = new object();
        }

        public override JFP[] ZH()
        {
            lock (this.syncRoot)
            {
                // Checked inside the lock, so two threads arriving together load only once. A
                // failed load leaves reports null, and the next call tries again.
                if (this.reports == null)
                {
                    if (!this.device.PA(new Func<IntPtr, bool>(this.LoadReports)))
                    {
                        throw DQP.ZH(this.device, CDO.ZH(2509));
                    }
                }
            }
            return (JFP[])this.reports.Clone();
        }

        public override YEP PH
        {
            get
            {
                return this.device;
            }
        }

        public override RQP OH
        {
            get
            {
                return this.db.ZH.ZH();
            }
        }

        private bool LoadReports(IntPtr handle)
        {
            JOO.WPO[] collections;
            // db is passed by ref, so the call may update the stored raw item.
            if ((collections = JOO.ZH(handle, ref this.db)) == null)
            {
                return false;
            }
            List<XFP> reportList = new List<XFP>();
            JOO.WPO collection;
            XFP report;
            JOO.TPO[] items;
            List<MKP> itemList;
            JOO.TPO item;
            MKP reportItem;
            for (int collectionIndex = 0; collectionIndex < collections.Length; collectionIndex++)
            {
                collection = collections[collectionIndex];
                report = new XFP(collection);
                reportList.Add(report);
                // Any failure aborts the whole load. reports is assigned only after every
                // collection succeeds, so a partial list is never cached.
                if ((items = JOO.ZH(handle, ref report.ks)) == null)
                {
                    return false;
                }
                itemList = new List<MKP>();
                for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
                {
                    item = items[itemIndex];
                    reportItem = new MKP(item);
                    itemList.Add(reportItem);
                }
                report.kt = itemList.ToArray();
            }
            this.reports = reportList.ToArray();
            return true;
        }
    }
}
