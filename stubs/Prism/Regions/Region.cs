// Stand-in for Prism (not served here): IRegion, Region and the region collection of Prism.Regions.
using System;
using System.Collections.Generic;

namespace Prism.Regions
{
    /// <summary>
    /// A named place holding views, one of which is active.
    /// </summary>
    public interface IRegion
    {
        /// <summary>The region's name.</summary>
        string Name { get; set; }

        /// <summary>The views in the region, in the order added.</summary>
        IEnumerable<object> Views { get; }

        /// <summary>The active view, or null.</summary>
        object ActiveView { get; }

        /// <summary>The manager whose collection holds the region, or null.</summary>
        IRegionManager RegionManager { get; set; }

        /// <summary>Adds a view (a view already in the region stays once) and returns the region's manager.</summary>
        IRegionManager Add(object view);

        /// <summary>Makes <paramref name="view"/> the active view, adding it first when needed.</summary>
        void Activate(object view);
    }

    /// <summary>
    /// A region keeping its views in memory with a single active view; needs no WPF.
    /// </summary>
    public class Region : IRegion
    {
        private readonly object _gate = new object();
        private readonly List<object> _views = new List<object>();
        private object _activeView;

        /// <inheritdoc/>
        public string Name { get; set; }

        /// <inheritdoc/>
        public IRegionManager RegionManager { get; set; }

        /// <inheritdoc/>
        public IEnumerable<object> Views
        {
            get
            {
                lock (_gate)
                {
                    return _views.ToArray();
                }
            }
        }

        /// <inheritdoc/>
        public object ActiveView
        {
            get
            {
                lock (_gate)
                {
                    return _activeView;
                }
            }
        }

        /// <inheritdoc/>
        public IRegionManager Add(object view)
        {
            lock (_gate)
            {
                if (!_views.Contains(view))
                {
                    _views.Add(view);
                }
            }

            return RegionManager;
        }

        /// <inheritdoc/>
        public void Activate(object view)
        {
            Add(view);
            lock (_gate)
            {
                if (ReferenceEquals(_activeView, view))
                {
                    return;
                }

                _activeView = view;
            }

            OnActiveViewChanged(view);
        }

        /// <summary>
        /// Called after the active view changed; a hosted region shows it here.
        /// </summary>
        protected virtual void OnActiveViewChanged(object activeView)
        {
        }
    }

    /// <summary>
    /// The regions of a region manager, by name.
    /// </summary>
    public interface IRegionCollection : IEnumerable<IRegion>
    {
        /// <summary>The region named <paramref name="regionName"/>; throws KeyNotFoundException when absent.</summary>
        IRegion this[string regionName] { get; }

        /// <summary>Adds a region under its name.</summary>
        void Add(IRegion region);

        /// <summary>Answers whether a region named <paramref name="regionName"/> exists.</summary>
        bool ContainsRegionWithName(string regionName);
    }

    /// <summary>
    /// Thread-safe region collection that sets each added region's manager.
    /// </summary>
    internal sealed class RegionCollection : IRegionCollection
    {
        private readonly IRegionManager _owner;
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>(StringComparer.Ordinal);

        public RegionCollection(IRegionManager owner)
        {
            _owner = owner;
        }

        public IRegion this[string regionName]
        {
            get
            {
                lock (_regions)
                {
                    if (regionName != null && _regions.TryGetValue(regionName, out IRegion region))
                    {
                        return region;
                    }
                }

                throw new KeyNotFoundException($"The region manager has no region named '{regionName}'.");
            }
        }

        public void Add(IRegion region)
        {
            lock (_regions)
            {
                _regions.Add(region.Name, region);
            }

            region.RegionManager = _owner;
        }

        public bool ContainsRegionWithName(string regionName)
        {
            lock (_regions)
            {
                return regionName != null && _regions.ContainsKey(regionName);
            }
        }

        public IEnumerator<IRegion> GetEnumerator()
        {
            lock (_regions)
            {
                return new List<IRegion>(_regions.Values).GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
