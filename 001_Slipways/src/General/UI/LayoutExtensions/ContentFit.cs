using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Slipways.General.UI.LayoutExtensions
{
    /// <summary>
    /// Resizes a RectTransform to fit the size of its content.
    /// </summary>
    ///
    /// <remarks>
    /// <para>The ContentFit functions similarly to the layout elements (<see cref="ILayoutElement"/>). It
    /// can make the RectTransform itself fit to the preferred, minimum or unconstrained size of itself.</para>
    /// <para>The size fit can be controlled horizontally and vertically using the <see cref="horizontalFit"/> and
    /// <see cref="verticalFit"/> properties, respectively. Each can be set to one of the following:
    /// <list type="bullet">
    /// <item> <description><b>Unconstrained</b> - The size fit is not honored, and size is left as set by any other
    /// UI components.</description> </item>
    /// <item> <description><b>Min Size</b> - The size of the RectTransform is set to its minimum size.</description>
    /// </item>
    /// <item> <description><b>Preferred Size</b> - The size of the RectTransform is set to its preferred size.</description>
    /// </item>
    /// </list>
    /// </para>
    /// </remarks>

    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class ContentFit : UIBehaviour, ILayoutSelfController
    {
        [SerializeField] private float _constrainToParentWidth;
        [SerializeField] private float _constrainToParentHeight;
        [SerializeField] private float _minWidth ;
        [SerializeField] private float _minHeight;
        [SerializeField] private float _maxWidth;
        [SerializeField] private float _maxHeight;

        /// <summary>
        /// The fit mode to use to determine the width.
        /// </summary>
        public enum FitMode
        {
            /// <summary>
            /// Don't perform any resizing.
            /// </summary>
            Unconstrained,

            /// <summary>
            /// Resize to the minimum size of the content.
            /// </summary>
            MinSize,

            /// <summary>
            /// Resize to the preferred size of the content.
            /// </summary>
            PreferredSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        [System.NonSerialized] private RectTransform m_Rect;
        
        private DrivenRectTransformTracker m_Tracker;

        public float constrainToParentWidth
        {
            get => _constrainToParentWidth;
            set
            {
                _constrainToParentWidth = value;
                SetDirty();
            }
        }
        
        public float constrainToParentHeight
        {
            get => _constrainToParentHeight;
            set
            {
                _constrainToParentHeight = value;
                SetDirty();
            }
        }
        
        public float minHeight
        {
            get => _minHeight;
            set
            {
                _minHeight = value;
                SetDirty();
            }
        }

        public float minWidth
        {
            get => _minWidth;
            set
            {
                _minWidth = value;
                SetDirty();
            }
        }
        
        public float maxHeight
        {
            get => _maxHeight;
            set
            {
                _maxHeight = value;
                SetDirty();
            }
        }

        public float maxWidth
        {
            get => _maxWidth;
            set
            {
                _maxWidth = value;
                SetDirty();
            }
        }

        /// <summary>
        /// The fit mode to use to determine the width
        /// </summary>
        public FitMode horizontalFit { get { return m_HorizontalFit; } set { if (SetStruct(ref m_HorizontalFit, value)) SetDirty(); } }
        /// <summary>
        /// The fit mode to use to determine the height.
        /// </summary>
        public FitMode verticalFit { get { return m_VerticalFit; } set { if (SetStruct(ref m_VerticalFit, value)) SetDirty(); } }

        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }
        
        private void HandleSelfFittingAlongAxis(int axis)
	    {
		    var constrainToParentSize = axis == 0 ? constrainToParentWidth : constrainToParentHeight;
		    var rectTransformParent = rectTransform.parent as RectTransform;
		    var parentSize = 0f;
		    
		    if (rectTransformParent != null) {
			    parentSize = LayoutUtility.GetPreferredSize(rectTransform.parent as RectTransform, axis);
		    }
	        
		    var maxSize = axis == 0 ? maxWidth : maxHeight;
		    var maxConstrainedToParentSize = (constrainToParentSize > 0)
			    ? parentSize * constrainToParentSize
			    : 0;
		    float constrainedMaxSize;
		    
		    if (maxSize > 0 && maxConstrainedToParentSize > 0)
		    {
			    constrainedMaxSize = Mathf.Min(maxSize, maxConstrainedToParentSize);
		    }
		    else if (maxSize > 0 && maxConstrainedToParentSize <= 0)
		    {
			    constrainedMaxSize = maxSize;
		    }
		    else if (maxConstrainedToParentSize > 0 && maxSize <= 0)
		    {
			    constrainedMaxSize = maxConstrainedToParentSize;
		    }
		    else
		    {
			    constrainedMaxSize = 0;
		    }

		    var minSize = axis == 0 ? minWidth : minHeight;
		    var fitting = axis == 0 ? horizontalFit : verticalFit;
		    
		    if (fitting == FitMode.Unconstrained)
		    {
		        // Keep a reference to the tracked transform, but don't control its properties:
		        m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None);
		        return;
		    }
	        
		    m_Tracker.Add(this, rectTransform, (axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY));

		    // Set size to min or preferred size
		    float size;
		    
		    if (fitting == FitMode.MinSize)
		    {
		        size = LayoutUtility.GetMinSize(m_Rect, axis);
		    }
		    else
		    {
		        size = LayoutUtility.GetPreferredSize(m_Rect, axis);
		    }

		    if (constrainedMaxSize > 0)
		    {
			    size = Mathf.Min(size, constrainedMaxSize);
		    };

		    if (minSize > 0)
		    {
			    size = Mathf.Max(minSize, size);
		    }

		    rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
	    }

        /// <summary>
        /// Calculate and apply the horizontal component of the size to the RectTransform
        /// </summary>
        public virtual void SetLayoutHorizontal()
        {
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        /// <summary>
        /// Calculate and apply the vertical component of the size to the RectTransform
        /// </summary>
        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        protected void SetDirty()
        {
            if (!IsActive())
                return;

            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

#if UNITY_EDITOR
        protected override void OnValidate()
        {
            SetDirty();
        }
#endif

        private static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
                return false;

            currentValue = newValue;
            return true;
        }

    }
}
