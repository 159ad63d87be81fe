/*
 * Keeps one user's licensed product names behind a private lock and is synchronized by a
 * dravivioDashboardSynchronizer once a day. Owner is XmlIgnore and is not restored on load.
 * Loaders therefore pass only the Products list into the live instance through Update, and that
 * instance keeps its owner.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using alroVel.IO;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Brarelio
{
    public class dravivioBrarelioLicences : dravivioSynchronizationObject, dravivioISaveCheck
    {
        /// <summary>
        /// 86400 seconds, which SynchronizationPeriod turns into 24 hours.
        /// </summary>
        private const int SYNC_PERIOD = 86400;

        [XmlIgnore]
        public override TimeSpan SynchronizationPeriod { get; } = TimeSpan.FromSeconds(SYNC_PERIOD);

        private dravivioUser _owner;
        private readonly object productsLock;

        public dravivioBrarelioLicences(dravivioUser owner)
        {
            _owner = owner;
            UserId = _owner.Id;
            Products = new List<string>(4);
            productsLock = new object();
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; it leaves every field at its default.
        /// </summary>
        public dravivioBrarelioLicences()
        {
        }

        [XmlIgnore]
        [dravivioSynchronizationMark(false)]
        public dravivioUser Owner => _owner;
        [XmlArrayItem("Product")]
        public List<string> Products { get; set; }
        [dravivioSynchronizationMark(false)]
        public string CheckHash { get; set; }
        [dravivioSynchronizationMark(false)]
        public int UserId { get; set; }

        public bool HasProduct(string product)
        {
            lock (productsLock)
            {
                return Products.Contains(product);
            }
        }

        public void AddProduct(string product)
        {
            lock (productsLock)
            {
                // The lock is reentrant, so calling HasProduct while holding it does not block; a
                // product already present is not added a second time.
                if (HasProduct(product))
                    return;
                Products.Add(product);
            }
        }

        public void Update(dravivioBrarelioLicences loaded)
        {
            Update(loaded.Products);
        }

        /// <summary>
        /// Replaces the list reference with the given list instead of merging, so products absent
        /// from the new list are dropped.
        /// </summary>
        public void Update(List<string> products)
        {
            lock (productsLock)
            {
                Products = products;
            }
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioDashboardSynchronizer(this);
        }
    }
}
