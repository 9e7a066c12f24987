using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Defines the ActionBehaviour for an action.
    /// Each ActionBehaviour has the behaviour attributes and the behaviour parameters.
    /// </summary>
    [Serializable]
    public sealed class ActionBehaviour
    {
        #region Private Fields
        /// <summary>
        /// Flags are held as ints so the serialized form does not depend on the private enum type.
        /// </summary>
        private int m_attributes;
        private int m_editableAttributes;
        private int m_visibleAttributes;
        private TimeSpan m_activeTime;
        private TimeSpan m_actionTimeoutTime;
        private int m_parallelWorkstations;
        #endregion

        #region Public Properties
        /// <summary>
        /// The amount of Active time for the action.
        /// Active time defines the number of minutes for which the action or task
        /// remains active in the agent's action queue
        /// </summary>
        /// <value>TimeSpan designating the total active time. Values below the minimum are raised to the minimum.</value>
        public TimeSpan ActiveTime
        {
            get { return m_activeTime; }
            set
            { 
                // Values below the minimum are raised, not rejected. The default constructor's
                // zero TimeSpan therefore becomes the minimum, and "no active time" is expressed
                // through EnableActiveTime instead.
                if (value.TotalMinutes < ObvilixCoreConstants.ActionBehaviour_MinMinutes)
                {
                    m_activeTime = new TimeSpan( 0, ObvilixCoreConstants.ActionBehaviour_MinMinutes, 0 );
                    return;
                }
                m_activeTime = value;
            }
        }

        /// <summary>
        /// Defines the ActionTimeoutTime for this action. ActionTimeout time defines the amount of time the Console Server waits for the action to complete at the agent side.
        /// If the agent does not return the status of the action. The action will be moved to an incomplete state on the console server.
        /// This setting applies to the next action.
        /// </summary>
        /// <seealso cref="TimeSpan"/>
        public TimeSpan ActionTimeoutTime
        {
            get { return m_actionTimeoutTime; }
            set { m_actionTimeoutTime = value; }
        }

        /// <summary>
        /// The recommended number of parallel selections allowed for the action.
        /// If set to -1 or 0 parallelization is set to unlimited with all selections presented in parallel
        /// Else the specified number of parallel actions will be presented to the user.
        /// E.g. If this set to 3 the console will present an action with 3 workstation selections only.
        /// </summary>
        public int RecommendedParallelWorkstations
        {
            get { return m_parallelWorkstations; }
            set { m_parallelWorkstations = value; }
        }

        /// <summary>
        /// Enable settings for this overall behaviour. This is a global on/off switch. If set 
        /// to false all settings for the behaviour are ignored irrespective of their enablement
        /// </summary>
        public bool EnableCustomActionBehaviour
        {
            get { return HasAttribute( EActionBehaviourAttributes.UseActionBehaviour ); }
            set { SetAttribute( EActionBehaviourAttributes.UseActionBehaviour, value ); }
        }

        /// <summary>
        /// Enable active time for this behaviour
        /// </summary>
        public bool EnableActiveTime
        {
            // The getters are gated by the master switch while the setters store the raw bit.
            // Turning EnableCustomActionBehaviour off and on again restores the earlier individual
            // settings.
            get { return HasAttribute( EActionBehaviourAttributes.ActiveTime ) && EnableCustomActionBehaviour; }
            set { SetAttribute( EActionBehaviourAttributes.ActiveTime, value ); }
        }

        /// <summary>
        /// Enable Soft Active time for this behaviour
        /// </summary>
        public bool EnableSoftActiveTime
        {
            // Soft active time requires both its own bit and EnableActiveTime, which in turn
            // requires EnableCustomActionBehaviour.
            get { return HasAttribute( EActionBehaviourAttributes.SoftActiveTime ) && EnableActiveTime; }
            set { SetAttribute( EActionBehaviourAttributes.SoftActiveTime, value ); }
        }

        /// <summary>
        /// Always show action behaviour prompt
        /// </summary>
        public bool AlwaysShowBehaviourPrompt
        {
            get { return HasAttribute( EActionBehaviourAttributes.AlwaysShowBehaviourPrompt ) && EnableCustomActionBehaviour; }
            set { SetAttribute( EActionBehaviourAttributes.AlwaysShowBehaviourPrompt, value ); }
        }

        /// <summary>
        /// Enable automatic Wake-on-LAN
        /// </summary>
        public bool EnableAutomaticWOL
        {
            get { return HasAttribute( EActionBehaviourAttributes.AutomaticWOL ) && EnableCustomActionBehaviour; }
            set { SetAttribute( EActionBehaviourAttributes.AutomaticWOL, value ); }
        }

        /// <summary>
        /// Enable notification on completion
        /// </summary>
        public bool NotifyOnCompletion
        {
            get { return HasAttribute( EActionBehaviourAttributes.NotifyOnCompletion ) && EnableCustomActionBehaviour; }
            set { SetAttribute( EActionBehaviourAttributes.NotifyOnCompletion, value ); }
        }

        /// <summary>
        /// Enable display of behaviour configuration
        /// </summary>
        public bool EnableBehaviourConfiguration
        {
            get { return ( VisibleAttributes != EActionBehaviourAttributes.None ); }

            // True sets every visibility bit and false clears them all. The getter reports true if
            // any single bit is still visible.
            set { VisibleAttributes = ( value ? EActionBehaviourAttributes.All : EActionBehaviourAttributes.None ); }
        }

        /// <summary>
        /// Indicates whether action requires to verify if loading task to agent is allowed by agent
        /// </summary>
        public bool RequireLoadinPermission
        {
            // Not gated by EnableCustomActionBehaviour, unlike the behaviour switches above.
            get { return( HasAttribute( EActionBehaviourAttributes.SkipOkToProcess ) == false ); }
        }

        /// <summary>
        /// True if the action should be not be queued in the workstation task queue.
        /// </summary>
        public bool SkipWorkstationQueue
        {
            // Also true whenever IsServerAction has been set, since ServerAction contains this
            // bit.
            get { return HasAttribute(EActionBehaviourAttributes.SkipWorkstationTaskQueue); }
        }

        /// <summary>
        /// True if the action is a server action.
        /// </summary>
        public bool IsServerAction
        {
            get { return HasAttribute(EActionBehaviourAttributes.ServerAction); }
            set { SetAttribute(EActionBehaviourAttributes.ServerAction, value); }
        }

        #region Visibility settings
        /// <summary>
        /// Show Active time
        /// </summary>
        public bool ShowActiveTime
        {
            get { return HasVisibleAttribute( EActionBehaviourAttributes.ActiveTime ); }
            set { SetVisibleAttribute( EActionBehaviourAttributes.ActiveTime, value ); }
        }

        /// <summary>
        /// Show Soft Active Time
        /// </summary>
        public bool ShowSoftActiveTime
        {
            get { return HasVisibleAttribute( EActionBehaviourAttributes.SoftActiveTime ); }
            set { SetVisibleAttribute( EActionBehaviourAttributes.SoftActiveTime, value ); }
        }

        /// <summary>
        /// Show Automatic WOL
        /// </summary>
        public bool ShowAutomaticWOL
        {
            get { return HasVisibleAttribute( EActionBehaviourAttributes.AutomaticWOL ); }
            set { SetVisibleAttribute( EActionBehaviourAttributes.AutomaticWOL, value ); }
        }

        /// <summary>
        /// Show Always Show Prompt
        /// </summary>
        public bool ShowAlwaysPrompt
        {
            get { return HasVisibleAttribute( EActionBehaviourAttributes.AlwaysShowBehaviourPrompt ); }
            set { SetVisibleAttribute( EActionBehaviourAttributes.AlwaysShowBehaviourPrompt, value ); }
        }

        /// <summary>
        /// Show Notify on Completion
        /// </summary>
        public bool ShowNotifyOnCompletion
        {
            get { return HasVisibleAttribute( EActionBehaviourAttributes.NotifyOnCompletion ); }
            set { SetVisibleAttribute( EActionBehaviourAttributes.NotifyOnCompletion, value ); }
        }
        #endregion

        #region Editablility settings
        /// <summary>
        /// Enable Active Time setting
        /// </summary>
        public bool IsActiveTimeEditable
        {
            get { return HasEditableAttribute( EActionBehaviourAttributes.ActiveTime ); }
            set { SetEditableAttribute( EActionBehaviourAttributes.ActiveTime, value ); }
        }

        /// <summary>
        /// Enable Soft Active Time setting
        /// </summary>
        public bool IsSoftActiveTimeEditable
        {
            get { return HasEditableAttribute( EActionBehaviourAttributes.SoftActiveTime ); }
            set { SetEditableAttribute( EActionBehaviourAttributes.SoftActiveTime, value ); }
        }

        /// <summary>
        /// Enable Automatic WOL setting
        /// </summary>
        public bool IsAutomaticWOLEditable
        {
            get { return HasEditableAttribute( EActionBehaviourAttributes.AutomaticWOL ); }
            set { SetEditableAttribute( EActionBehaviourAttributes.AutomaticWOL, value ); }
        }

        /// <summary>
        /// Enable Always Prompt setting
        /// </summary>
        public bool IsAlwaysPromptEditable
        {
            get { return HasEditableAttribute( EActionBehaviourAttributes.AlwaysShowBehaviourPrompt ); }
            set { SetEditableAttribute( EActionBehaviourAttributes.AlwaysShowBehaviourPrompt, value ); }
        }

        /// <summary>
        /// Enable Notify on Completion setting
        /// </summary>
        public bool IsNotifyOnCompletionEditable
        {
            get { return HasEditableAttribute( EActionBehaviourAttributes.NotifyOnCompletion ); }
            set { SetEditableAttribute( EActionBehaviourAttributes.NotifyOnCompletion, value ); }
        }
        #endregion
        #endregion // Public Properties

        #region Action Behaviour Attributes
        /// <summary>
        /// All (0xFFFF) covers every defined bit, so visibility set to All reports every Show
        /// property as true.
        /// </summary>
        [Flags]
        private enum EActionBehaviourAttributes
        {
            None                      = 0,
            UseActionBehaviour        = 1,
            ActiveTime                = 2,
            AlwaysShowBehaviourPrompt = 4,
            AutomaticWOL              = 8,
            NotifyOnCompletion        = 0x10,
            SoftActiveTime            = 0x20,
            SkipWorkstationTaskQueue  = 0x40,
            SkipOkToProcess           = 0x80,
            /// <summary>
            /// ServerAction is 0xC0, the union of SkipWorkstationTaskQueue (0x40) and
            /// SkipOkToProcess (0x80). Setting IsServerAction therefore also makes
            /// SkipWorkstationQueue true and RequireLoadinPermission false. Testing it returns true
            /// only when both bits are set.
            /// </summary>
            ServerAction              = 0xC0,
            All                       = 0xFFFF
        }

        private EActionBehaviourAttributes Attributes
        {
            get { return (EActionBehaviourAttributes)m_attributes; }
            set { m_attributes = (int)value; }
        }

        private EActionBehaviourAttributes EditableAttributes
        {
            get { return(EActionBehaviourAttributes)m_editableAttributes; }
            set { m_editableAttributes = (int)value; }
        }

        private EActionBehaviourAttributes VisibleAttributes
        {
            get { return (EActionBehaviourAttributes)m_visibleAttributes; }
            set { m_visibleAttributes = (int)value; }
        }

        static public ActionBehaviour CreateReportActionBehaviour()
        {
            ActionBehaviour result = new ActionBehaviour();
            // Setting the server flag also sets the skip-queue and skip-permission bits.
            // UseActionBehaviour stays on from the constructor, and only WOL and active time are
            // turned off.
            result.IsServerAction = true;
            result.EnableAutomaticWOL = false;
            result.EnableActiveTime = false;
            return result;
        }
        #endregion // Action Behaviour Attributes

        #region Constructors
        /// <summary>
        /// Constructs an action behavior with no active time and the default activity time-out
        /// </summary>
        public ActionBehaviour()
            : this( new TimeSpan(0) )
        {
            // Active time was clamped to the minimum by the chained constructor; this clears the
            // flag so the value is not applied.
            EnableActiveTime = false;
        }

        /// <summary>
        /// Constructs an action behavior with the specified active time at the agent side and the default timeout on 
        /// the console server side
        /// </summary>
        /// <param name="activeTime">Active time the action should remain in the agent's task queue</param>
        public ActionBehaviour( TimeSpan activeTime )
            : this( activeTime, TimeSpan.MinValue )
        {}

        /// <summary>
        /// Constructs an action behavior with the specified active time at the agent side and the specified timeout on 
        /// the console server side
        /// </summary>
        /// <param name="activeTime">Active time the action should remain in the agent's task queue</param>
        /// <param name="taskTimeoutTime">Timeout time for the action on the console server side</param>
        public ActionBehaviour( TimeSpan activeTime, TimeSpan taskTimeoutTime )
        {
            ActiveTime = activeTime;
            ActionTimeoutTime = taskTimeoutTime;

            // By default, soft active time, the always-prompt flag, completion notices and the
            // server bits are all off.
            Attributes = EActionBehaviourAttributes.UseActionBehaviour | 
                                       EActionBehaviourAttributes.ActiveTime |
                                       EActionBehaviourAttributes.AutomaticWOL;

            EditableAttributes = EActionBehaviourAttributes.All;
            VisibleAttributes = EActionBehaviourAttributes.All;
            // -1 means no limit on parallel workstation selections.
            RecommendedParallelWorkstations = -1;
        }

        /// <summary>
        /// Constructs and action behaviour that is a copy of the input
        /// </summary>
        /// <param name="behaviour">The source object to construct this behavior from</param>
        public ActionBehaviour( ActionBehaviour behaviour )
        {
            // Throws NullReferenceException for a null source, since CopySettingsFrom reads its
            // members directly.
            CopySettingsFrom( behaviour );
        }

        /// <summary>
        /// Copy behaviour settings from another ActionBehaviour object
        /// </summary>
        /// <param name="behaviour">The source object to copy the settings from</param>
        public void CopySettingsFrom(ActionBehaviour behaviour)
        {
            Attributes = behaviour.Attributes;
            VisibleAttributes = behaviour.VisibleAttributes;
            EditableAttributes = behaviour.EditableAttributes;
            // Goes through the property, so the value is re-clamped to the minimum.
            ActiveTime = behaviour.ActiveTime;
            ActionTimeoutTime = behaviour.ActionTimeoutTime;
            RecommendedParallelWorkstations = behaviour.RecommendedParallelWorkstations;
        }
        #endregion

        #region Private Visibility/Editability Helpers
        private bool HasVisibleAttribute( EActionBehaviourAttributes attribute )
        {
            return ((VisibleAttributes & attribute) == attribute);
        }
        private void SetVisibleAttribute( EActionBehaviourAttributes attribute, bool value )
        {
            if( value )
            {
                VisibleAttributes |= attribute;
            }
            else
            {
                // Need to perform an extra check prior to XORing, since otherwise
                // non-existant attributes can get flipped
                if( ( VisibleAttributes & attribute ) == attribute )
                { 
                    VisibleAttributes ^= attribute;
                }
            }
        }

        private bool HasEditableAttribute( EActionBehaviourAttributes attribute )
        {
            return ((EditableAttributes & attribute) == attribute);
        }

        private void SetEditableAttribute( EActionBehaviourAttributes attribute, bool value )
        {
            if( value )
            {
                EditableAttributes |= attribute;
            }
            else
            {
                // Need to perform an extra check prior to XORing, since otherwise
                // non-existant attributes can get flipped
                if( ( EditableAttributes & attribute ) == attribute )
                { 
                    EditableAttributes ^= attribute;
                }
            }
        }

        /// <summary>
        /// All bits of the argument must be present. Passing None therefore always returns true,
        /// and ServerAction returns true only if both 0x40 and 0x80 are set.
        /// </summary>
        private bool HasAttribute( EActionBehaviourAttributes attribute )
        {
            return ((Attributes & attribute) == attribute);
        }
        /// <summary>
        /// For a multi-bit flag such as ServerAction, the clear branch runs only when every one of
        /// its bits is set. If only 0x40 or only 0x80 is present, clearing ServerAction leaves that
        /// bit in place.
        /// </summary>
        private void SetAttribute( EActionBehaviourAttributes attribute, bool value )
        {
            if( value )
            {
                Attributes |= attribute;
            }
            else
            {
                // Need to perform an extra check prior to XORing, since otherwise
                // non-existant attributes can get flipped
                if( ( Attributes & attribute ) == attribute )
                { 
                    Attributes ^= attribute;
                }
            }
        }
        #endregion
    }

    [Serializable, System.Runtime.Serialization.DataContract]
    class ActionDataMap : IActionDataMap
    {
        /// <summary>
        /// The private dictionary is the only serialized member, so everything placed in the map
        /// must survive the data-contract serializer. EnforceTypeConstraint limits entries to such
        /// types.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private Dictionary<string, object> _Data;

        public ActionDataMap()
        {
            _Data = new Dictionary<string, object>();
        }

        public ActionDataMap(IActionDataMap map)
        {
            // Throws if two entries share a key. Values are copied by reference, so a nested
            // IActionDataMap is shared with the source rather than cloned.
            _Data = map.ToDictionary(i => i.Key, i => i.Value);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key and InvalidCastException when T is not the
        /// exact stored type. For example, an int stored under a key cannot be read with
        /// Get&lt;long&gt;.
        /// </summary>
        public T Get<T>(string key)
        {
            object value = this[key];
            return (T)value;
        }

        public void Set<T>(string key, T value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Never throws for a missing key or a type mismatch. Both return false with default(T); a
        /// stored int 5 read as long gives false and 0.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            object result;

            if (_Data.TryGetValue(key, out result) && result is T)
            {
                value = (T)result;
                return true;
            }
            else
            {
                value = default(T);
                return false;
            }
        }

        public object this[string key]
        {
            get { return _Data[key]; }

            set
            {
                // The check runs before the store, so a rejected value leaves any existing entry
                // under the key untouched. An accepted value replaces it.
                EnforceTypeConstraint(value);
                _Data[key] = value;
            }
        }

        #region Explicit IEnumerable implementation

        /// <summary>
        /// Enumerates the live dictionary; changing the map while iterating throws
        /// InvalidOperationException on the next step.
        /// </summary>
        IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
        {
            foreach (KeyValuePair<string, object> item in _Data)
            {
                yield return item;
            }
        }

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (KeyValuePair<string, object> item in _Data)
            {
                yield return item;
            }
        }

        #endregion

        /// <summary>
        /// Only these value kinds may be stored: primitives (including bool, char, IntPtr), string,
        /// decimal, Guid, TimeSpan, DateTime and nested maps. Enums, arrays and other objects are
        /// rejected, and null always throws.
        /// </summary>
        private void EnforceTypeConstraint(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            
            if (value.GetType().IsPrimitive
                || value is string
                || value is decimal
                || value is IActionDataMap
                || value is Guid
                || value is TimeSpan
                || value is DateTime)
            {
                return;
            }

            throw new ArgumentException(string.Format("Invalid data type: {0}", value.GetType()));
        }
    }

    /// <summary>
    /// Defines a unique object that has an associated ProductId and a string identifying the ActionId
    /// </summary>
    [Serializable]
    public sealed class ActionId
    {
        static private char g_normalizeSeparatorChar = ':';
        private ProductId m_productId;
        private string m_actionId;

        /// <summary>
        /// Gets the product ID that defines the "namespace" for this action
        /// </summary>
        public ProductId ProductId
        {
            get { return m_productId; }
        }

        /// <summary>
        /// Creates an ActionId instance
        /// </summary>
        /// <param name="productId">The product "namespace" in which this action ID is valid</param>
        /// <param name="actionId">The globally unique action ID string</param>
        public ActionId( ProductId productId, string actionId )
        {
            m_productId = productId;
            m_actionId = actionId;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="src">The source object to copy the attributes from</param>
        public ActionId(ActionId src)
        {
            m_productId = src.m_productId;
            m_actionId = src.m_actionId;
        }

        /// <summary>
        /// Performs an equality comparison of the current instance against the passed in object
        /// </summary>
        /// <param name="obj">The object to compare the current instance against</param>
        /// <returns>True if the object is an ActionId type and the IDs match, False otherwise</returns>
        public override bool Equals(object obj)
        {
            if (null == obj)
            {
                return false;
            }

            ActionId rhs = obj as ActionId;

            if (null == rhs)
            {
                return false;
	        }

            // both the product and action must match
	        return (object.Equals(m_productId, rhs.m_productId)) && 
                    (m_actionId.Equals(rhs.m_actionId));
        }

        /// <summary>
        /// Equal comparison operator for the ActionId type
        /// </summary>
        /// <param name="a">Left side of the comparison</param>
        /// <param name="b">Right side of the comparison</param>
        /// <returns>True if the two objects are equal, False otherwise</returns>
        static public bool operator==( ActionId a, ActionId b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // The casts to object avoid re-entering this operator, which would recurse forever.
            // Two nulls were already handled by ReferenceEquals above.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Unequal comparison operator for the ActionId type
        /// </summary>
        /// <param name="a">Left side of the comparison</param>
        /// <param name="b">Right side of the comparison</param>
        /// <returns>True if the two objects are not equal, False otherwise</returns>
        static public bool operator!=( ActionId a, ActionId b)
        {
            return !(a==b);
        }

        /// <summary>
        /// Returns an unique hash code for the ActionId object
        /// </summary>
        /// <returns>A (non-zero) hash code</returns>
        public override int GetHashCode()
        {
	        // Equal ActionIds always produce equal hashes because both inputs come from the fields
	        // Equals compares.
	        return (((object)m_productId == null) ? 0 : m_productId.GetHashCode()) | m_actionId.GetHashCode();
        }

        /// <summary>
        /// Gets the string representation of this ActionId
        /// </summary>
        /// <returns>The string representing this ActionId</returns>
        public override string ToString()
	    {
		    return ToString( false );
	    }

        /// <summary>
        /// Gets the ActionId as a normalized string
        /// </summary>
        /// <param name="bNormalized">If True the normalized string including the ProductId is returned, False otherwise</param>
        /// <returns>string containing the ActionId</returns>
        public string ToString( bool bNormalized )
        {
            if (bNormalized && ((object)m_productId != null))
            {
                // Parse reverses this only when the action string itself contains no separator
                // character.
                return m_productId.ToString() + g_normalizeSeparatorChar + m_actionId;
            }

            return m_actionId;
	    }

        /// <summary>
        /// Parses an ActionId that is stored in a normalized string format
        /// </summary>
        /// <param name="actionIdString">The string containing the normalized ActionId</param>
        /// <returns></returns>
        public static ActionId Parse( string actionIdString ) 
	    {
            ActionId actionId = null;
            ProductId productId = null;

		    // Only the first part before the separator is treated as the product. A string with
		    // more than one separator, such as "a:b:c", splits into three parts and the method
		    // returns null.
		    if (actionIdString.Contains(g_normalizeSeparatorChar.ToString()))
		    {
                string[] sNormalizedActionId = actionIdString.Split(g_normalizeSeparatorChar);

			    if (sNormalizedActionId.Length == 2)
			    {
				    productId = ProductId.Parse(sNormalizedActionId[0]);
				    // For "P:run" the product is parsed from "P" and the action ID is "run". A
				    // trailing separator ("P:") still gives two parts, with an empty action ID.
				    actionId = new ActionId(productId, sNormalizedActionId[1]);
			    }
		    } 
		    else 
		    {
			    // the actionstring was not normalized, assume it's in the product's namespace
                actionId = new ActionId(null, actionIdString);
		    }

		    return actionId;
	    }

        /// <summary>
        /// Gets the separator character placed between the product ID and the action ID in the normalized form
        /// </summary>
        public static char NormalizeSeparatorChar
        {
            get { return g_normalizeSeparatorChar; }
        }

        // Construction without all the parameters is not allowed, so make it private
        private ActionId()
        {
        }
    }

    /// <summary>
    /// Defines an action object that can be used by an action to perform specific functionality
    /// The console release is shipped with standard actions. Custom actions can be created using this object.
    /// </summary>
    [Serializable]
    public sealed class ActionInfo
    {
        /// <summary>
        /// This is the visual representation of the ActionInfo as it is seen inside the console.
        /// </summary>
        public string DisplayName
        {
            get { return m_displayStr; }
        }

        /// <summary>
        /// The description of the particular action.
        /// </summary>
        public string Description
        {
            get { return m_descStr; }
        }

        /// <summary>
        /// Specifies the manner in which the action should be presented in the console menu.
        /// </summary>
        /// <remarks>
        /// Two menu items are available
        /// <list type = "bulleted">
        ///     <item>
        ///         <description>
        ///             MenuOnly : Only display the action in the action menu.
        ///         </description>
        ///     </item>
        ///     <item>
        ///         <description>
        ///             MenuAndContextMenu: Display the action in the action menu and the workstation context menus.
        ///         </description>
        ///     </item>
        /// </list>
        /// </remarks>
        public ActionMenu ActionMenu
        {
            get { return m_actionMenu; }
        }

        /// <summary>
        /// Submenu path is a slash delimited path of the submenu to which the action is added.
        /// For example if SubmenuPath is set to
        ///   "MyNewSubmenu/AnotherSubmenu" then
        ///               it will appear in the context menu like this:
        ///    
        ///  /->MyNewSubmenu
        ///             /->AnotherSubmenu
        ///                      /-> MyAction 
        ///
        /// If this is null or empty, action will be added directly to console node menu or context menu.
        /// </summary>
        public string SubmenuPath
        {
            get { return m_SubMenuPath; }
        }

        /// <summary>
        /// Setting this parameter allows the console to decide how to compact the workstation node menu or the action dialog.
        /// </summary>
        public ActionMenuRegion ActionMenuRegion
        {
            get { return m_actionMenuSuggestedLocation; }
            set { m_actionMenuSuggestedLocation = value; }
        }

        /// <summary>
        /// List of all the affected workstation and server nodes. Can be both server and workstation nodes OR one type only.
        /// (Only used when action belongs to a single product)
        /// </summary>
        public IEnumerable<ConsoleNode> AffectedNodes
        {
            get { return m_affectedNodes; }
        }

        /// <summary>
        /// The tag used for the icon to be displayed on the console.
        /// </summary>
        public string IconTag
        {
            get { return m_IconTag; }
        }

        /// <summary>
        /// Defines the ProductId for the product associated with this action.
        /// </summary>
        public ProductId ProductId
        {
            get { return m_thisProductId; }
        }

        /// <summary>
        /// The Normalized tag used for the icon to be displayed on the console.
        /// </summary>
        public string NormalizedIconTag
        {
            get { return m_NormalizedIconTag; }
        }

        /// <summary>
        /// Defines the unique identifier for the action, this is unique through out the Console Management Framework.
        /// </summary>
        public ActionId ActionId
        {
            get { return m_actionId; }
        }

        /// <summary>
        /// List of privileges required for this action.
        /// </summary>
        public List<Privilege> RequiredPrivileges
        {
            get { return m_requiredPrivileges; }
        }

        /// <summary>
        /// Raised when the Enabled property changes
        /// </summary>
        public event OnActionInfoPropertyChangeDelegate OnEnableChanged
        {
            add
            {
                // remove first so that a handler is never subscribed twice
                m_OnEnableChanged -= value;
                m_OnEnableChanged += value;
            }
            remove { m_OnEnableChanged -= value; }
        }

        /// <summary>
        /// Raised when the Checked property changes
        /// </summary>
        public event OnActionInfoPropertyChangeDelegate OnCheckedChanged
        {
            add
            {
                // remove first so that a handler is never subscribed twice
                m_OnCheckedChanged -= value;
                m_OnCheckedChanged += value;
            }
            remove { m_OnCheckedChanged -= value; }
        }

        /// <summary>
        /// Raised when the Bulleted property changes
        /// </summary>
        public event OnActionInfoPropertyChangeDelegate OnBulletedChanged
        {
            add
            {
                // remove first so that a handler is never subscribed twice
                m_OnBulletedChanged -= value;
                m_OnBulletedChanged += value;
            }
            remove { m_OnBulletedChanged -= value; }
        }

        /// <summary>
        /// Constructs an action instance that is defined by the parameters passed to it.
        /// The console supports bulk operations on workstations and servers.
        /// </summary>
        /// <remarks>
        /// Use SingleWorkstationAction and SingleServerAction attributes if the action is operated on a single server or workstation. Examples include, Modify Settings, Shutdown and Agent Uninstall.
        /// </remarks>
        /// <param name="productId">The console product ID of the product that this action belongs to and will use for sending the action to the agent</param>
        /// <param name="id">Action ID: This has to be unique for this application throughout the framework. i.e. there should be no other action with this ID in the system.</param>
        /// <param name="displayStr">Display string of the action.</param>
        /// <param name="description">Description of the action.</param>
        /// <param name="type">Attributes determining the location where the action can be accessed from.</param>
        /// <param name="actionAttrs">This defines the behavior of the action.</param>
        /// <param name="nodes">List of Server and WorkStation nodes where this action is defined.</param>
        /// <param name="reportAttrs">ReportAttributes let the console treat this action as a report action</param>
        /// <param name="defaultBehaviour">ActionBehaviour that is applicable to this action.</param>
        /// <param name="iconTag">Icon tag to be used for showing an icon for this action</param>
        /// <param name="requiredPrivileges">Privileges required for executing this action</param>
        public ActionInfo(ProductId productId, ActionId id, 
            string displayStr, string description, ActionMenu type, ActionAttributes actionAttrs, 
            ActionBehaviour defaultBehaviour, List<ConsoleNode> nodes, ReportAttributes reportAttrs, string iconTag,
            List<Privilege> requiredPrivileges )
            : this( productId, id, 
                    displayStr, description, type, actionAttrs,
                    defaultBehaviour, nodes, reportAttrs, iconTag )
        {
            if (requiredPrivileges != null)
            {
                if (m_requiredPrivileges == null)
                {
                    // allocate
                    m_requiredPrivileges = new List<Privilege>();
                }
                else
                {
                    // clear previous contents
                    m_requiredPrivileges.Clear();
                }

                // The privileges are copied, so changes to the caller's list after construction do
                // not affect this action.
                m_requiredPrivileges.AddRange(requiredPrivileges);
            }
        }

        /// <summary>
        /// Constructs an action instance that is defined by the parameters passed to it.
        /// The console supports bulk operations on workstations and servers.
        /// </summary>
        /// <remarks>
        /// Use SingleWorkstationAction and SingleServerAction attributes if the action is operated on a single server or workstation. Examples include, Modify Settings, Shutdown and Agent Uninstall.
        /// </remarks>
        /// <param name="productId">The console product ID of the product that this action belongs to and will use for sending the action to the agent</param>
        /// <param name="id">Action ID: This has to be unique for this application throughout the framework. i.e. there should be no other action with this ID in the system.</param>
        /// <param name="displayStr">Display string of the action.</param>
        /// <param name="description">Description of the action.</param>
        /// <param name="type">Attributes determining the location where the action can be accessed from.</param>
        /// <param name="actionAttrs">This defines the behavior of the action.</param>
        /// <param name="nodes">List of Server and WorkStation nodes where this action is defined.</param>
        /// <param name="reportAttrs">ReportAttributes let the console treat this action as a report action</param>
        /// <param name="defaultBehaviour">ActionBehaviour that is applicable to this action.</param>
        /// <param name="iconTag">Icon tag to be used for showing an icon for this action</param>
        /// <param name="requiredPrivilege">Privilege required for executing this action</param>
        public ActionInfo(ProductId productId, ActionId id, 
            string displayStr, string description, ActionMenu type, ActionAttributes actionAttrs, 
            ActionBehaviour defaultBehaviour, List<ConsoleNode> nodes, ReportAttributes reportAttrs, string iconTag,
            Privilege requiredPrivilege )
            : this( productId, id, 
                    displayStr, description, type, actionAttrs,
                    defaultBehaviour, nodes, reportAttrs, iconTag, new List<Privilege>() { requiredPrivilege })
        {
        }

        /// <summary>
        /// Set the submenu path to the action. For usage description see <see cref="SubmenuPath"></see>.
        /// </summary>
        /// <param name="submenuPath">The submenu path</param>
        public void SetSubmenuPath(string submenuPath)
        {
            if( submenuPath == null )
            {
                throw new ArgumentNullException();
            }

            m_SubMenuPath = submenuPath;
        }

        /// <summary>
        /// Determines if the action matches a given node type, menu type and attribute filter
        /// </summary>
        /// <param name="nodeFilter">The node being filtered</param>
        /// <param name="actionType">The type of action or Any to select all</param>
        /// <param name="attributeFilter">The attributes to search for, only these will be checked</param>
        /// <returns>True if the action matches the criteria</returns>
        public bool ActionMatchesFilter( ConsoleNode nodeFilter, ActionMenu actionType, ActionAttributes attributeFilter )
        {
            bool bMatches = false;

            if (m_affectedNodes.Contains( nodeFilter ))
            {
                // ActionMenu.Any in the filter matches every menu placement; an action's own menu
                // value is compared exactly.
                if ((actionType == ActionMenu.Any) || (actionType == m_actionMenu))
                {
                    // Every bit in attributeFilter must be present. A filter with no bits
                    // therefore matches on node and menu alone.
                    if ( (Attributes & attributeFilter) == attributeFilter )
                    {
                        bMatches = true;
                    }
                }
            }

            return bMatches;
        }

        /// <summary>
        /// Compares two ActionInfo objects using action ID and menu type. If both are same, they are considered equal.
        /// </summary>
        /// <param name="obj">The object to compare against the current instance</param>
        /// <returns>Returns true if the two objects are equal</returns>
        public override bool Equals(object obj)
        {
            ActionInfo actionInfoObj = obj as ActionInfo;

            if (actionInfoObj == null)
            {
                return false;
            }
            else
            {
                // ActionId is compared with its == operator, so two distinct ActionId instances
                // with the same product and action are equal.
                return ((ActionId == actionInfoObj.ActionId) && (ActionMenu == actionInfoObj.ActionMenu) &&
                    (SubmenuPath == actionInfoObj.SubmenuPath));
            }
        }

        /// <summary>
        /// Returns a hash code built from the action ID, the menu type and the submenu path
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // SubmenuPath is set to empty in the constructor and SetSubmenuPath rejects null, so
            // this call does not throw. Equal objects hash alike because the same three fields
            // decide Equals.
            return (ActionId.GetHashCode() | (ActionMenu.GetHashCode()) | ((SubmenuPath.GetHashCode()) << 8));
        }

        /// <summary>
        /// Returns the default behaviour for this action
        /// </summary>
        public ActionBehaviour DefaultBehaviour
        {
            get { return m_behaviour; }
        }

        /// <summary>
        /// The report attributes of this action
        /// </summary>
        public ReportAttributes ReportAttributes
        {
            get { return (ReportAttributes)m_reportAttrs; }
            private set { m_reportAttrs = (int)value; }
        }

        /// <summary>
        /// Controls whether the action is enabled for the user
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                // only fire the event when the value changes
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    FireChangeEvent(m_OnEnableChanged);
                }
            }
        }

        /// <summary>
        ///	Controls the checkbox state.
        /// </summary>
        public bool Checked
        {
            get { return m_Checked; }
            set
            {
                // only fire the event when the value changes
                if (m_Checked != value)
                {
                    m_Checked = value;
                    FireChangeEvent(m_OnCheckedChanged);
                }
            }
        }

        /// <summary>
        ///	Controls whether the action is bulleted
        /// </summary>
        public bool Bulleted
        {
            get { return m_Bulleted; }
            set
            {
                // only fire the event when the value changes
                if (m_Bulleted != value)
                {
                    m_Bulleted = value;
                    FireChangeEvent(m_OnBulletedChanged);
                }
            }
        }

        //
        //
        // IMPLEMENTATION PART
        //
        //

        private ActionId                    m_actionId;                   // Unique identifier for each action
        private string                      m_displayStr;                 // Text shown on console for this action
        private string                      m_descStr;                    // Description of ActionName
        private String                      m_SubMenuPath;               // Submenu where the action appears
        private ActionMenu                  m_actionMenu;                 // Where the action should appear on the console
        private ActionMenuRegion            m_actionMenuSuggestedLocation;//This option allows the action creator to recommend where Check/Bullet should appear
        private int                         m_actionAttrs;                // Attributes defining the action
        private List<ConsoleNode>           m_affectedNodes;              // Nodes affected by the action
        private int                         m_reportAttrs;                // Attributes defining the action if its a report action
        private String                      m_IconTag;                    // Tag for the action icon
        private string                      m_NormalizedIconTag;          // Normalized tag for the action icon
        private ProductId                   m_thisProductId;              // The productId of the product that defined the action
        private ActionBehaviour             m_behaviour;                  // Defines the default behaviour for the action
        private List<Privilege>             m_requiredPrivileges;         // Privileges required for displaying the action
        private bool                        m_Enabled;                    // Whether the action is enabled (clickable) or not
        private bool                        m_Checked;                    // Whether the menu item is checked or not
        private bool                        m_Bulleted;                   // Whether the menu item is bulleted or not
        /// <summary>
        /// Handlers are not serialized, so a deserialized copy starts with no subscribers for any
        /// of the three events.
        /// </summary>
        [NonSerialized]
        private OnActionInfoPropertyChangeDelegate m_OnEnableChanged;     // Called when the property is set
        [NonSerialized]
        private OnActionInfoPropertyChangeDelegate m_OnCheckedChanged;    // Called when the property is set
        [NonSerialized]
        private OnActionInfoPropertyChangeDelegate m_OnBulletedChanged;   // Called when the property is set

        /// <summary>
        /// Constructs an ActionInfo object using the specified set of parameters.
        /// </summary>
        /// <param name="productId">The console product ID this action belongs to</param>
        /// <param name="id">Unique action identifier</param>
        /// <param name="displayStr">Display name of the action</param>
        /// <param name="description">Description for the action</param>
        /// <param name="type">Where the action should appear</param>
        /// <param name="actionAttrs">The attributes for this action</param>
        /// <param name="defaultBehaviour">The default behaviour of the action</param>
        /// <param name="nodes">List of console nodes affected by this action</param>
        /// <param name="reportAttrs">Report Attributes for this action</param>
        /// <param name="iconTag">Icon tag for the action</param>
        private ActionInfo(ProductId productId, ActionId id, string displayStr, string description,
			ActionMenu type, ActionAttributes actionAttrs, ActionBehaviour defaultBehaviour,
			List<ConsoleNode> nodes, ReportAttributes reportAttrs, string iconTag)
		{
			// Validation runs before any field is assigned, so an invalid attribute combination
			// throws without building a partial object.
			ValidateActionAttributes(actionAttrs, displayStr, id);

			m_thisProductId = new ProductId( productId );
			m_actionId = id;
			m_displayStr = displayStr;
			m_descStr = description;
			m_actionMenu = type;
			m_actionMenuSuggestedLocation = ActionMenuRegion.Any;
			// The node list is copied; a null list throws from the List constructor.
			m_affectedNodes = new List<ConsoleNode>(nodes);
			ReportAttributes = reportAttrs;

            m_IconTag = iconTag;
            // iconTag must not be null here. A non-empty tag becomes the product's string form, a
            // colon, then the tag; an empty tag leaves NormalizedIconTag empty instead of
            // producing a bare "product:".
            if (iconTag.Length > 0)
                m_NormalizedIconTag = productId.ToString() + ":" + iconTag;
            else
                m_NormalizedIconTag = "";
            m_SubMenuPath = "";

			// for all actions which do not have these two enabled, we ensure they are disabled
			if( (actionAttrs & (ActionAttributes.ManagedWorkstationAction | ActionAttributes.UnmanagedWorkstationAction)) == 0 )
			{
				// default to managed if there is no preference
				actionAttrs |= ActionAttributes.ManagedWorkstationAction;
			}

			Attributes = actionAttrs;
			// The behaviour is copied, so later changes to the caller's object do not reach this
			// action. defaultBehaviour must be non-null because the copy dereferences it.
			m_behaviour = new ActionBehaviour( defaultBehaviour );
			// Starts null; only the public constructors that take privileges fill it in, so
			// RequiredPrivileges can be null when a null list is passed.
			m_requiredPrivileges = null;
            // m_Enabled starts false, so this assignment does fire the change path; no handler can
            // be attached yet, so nothing is called.
            Enabled = true;
            Checked = false;
            Bulleted = false;
		}

        /// <summary>
        /// Determines if the ActionInfo has the specified attribute
        /// </summary>
        /// <param name="actionAttr">The ActionAttributes to check</param>
        /// <returns>True if it has the specified attribute, False otherwise</returns>
        public bool HasAttribute( ActionAttributes actionAttr )
        {
            return ((Attributes & actionAttr) == actionAttr);
        }

        #region Action Attributes
        /// <summary>
		/// Defines the attributes of an action.
		/// </summary>
		public ActionAttributes Attributes
		{
            get { return (ActionAttributes)m_actionAttrs; }
            private set { m_actionAttrs = (int)value; }
		}
        #endregion

        private void FireChangeEvent(OnActionInfoPropertyChangeDelegate delegateToFire)
        {
            if (delegateToFire != null)
                delegateToFire(this);
        }

        /// <summary>
        /// Performs consistency checks post construction for the action attributes
        /// </summary>
        static private void ValidateActionAttributes( ActionAttributes actionAttrs, string displayName, ActionId actionId )
        {
            // Don't allow the use of DoubleWorkstationAction and SingleWorkstationAction or MultiWorkstationAction at the same time
            if ((actionAttrs & ActionAttributes.DoubleWorkstationAction) == ActionAttributes.DoubleWorkstationAction)
            {
                if ((actionAttrs & ActionAttributes.SingleWorkstationAction) != 0 ||
                    (actionAttrs & ActionAttributes.MultiWorkstationAction) != 0)
                {
                    throw new ArgumentException("Invalid action attributes combination. You can not use attribute DoubleWorkstationAction along with SingleWorkstationAction or MultiWorkstationAction. " + "\n" +
                        " Details: " + "\n" +
                        " ActionName: '" + displayName + "'" + "\n" +
                        " ActionId: '" + actionId.ToString(true) + "'");
                }
            }
        }
    }

    #region Public Extensions
    /// <summary>
    /// Class containing extensions to the built in System.Array class
    /// </summary>
    public static class SystemArrayExtensions
    {
        /// <summary>
        /// Gets a parameter's value from the TaskActionParams 
        /// There must be an accompanying PassParameters(new ActionParameter[] { new ActionParameter() { Name = "FIRST_NUMBER", ParameterType = typeof(String), Value = "10" }}, sessionHandle);
        /// This function will retrieve a parameter for the type and index number supplied 
        /// If the parameter value is null an ArgumentNullException is thrown
        /// If there is a parameter that does not match the requested type an exception is thrown
        /// </summary>
        /// <typeparam name="T">The expected type of the parameter, must match the passed in type as in the example above</typeparam>
        /// <param name="parameters">The TaskActionParams to operate on</param>
        /// <param name="index"> a zero-based index 'n' of the parameter to return, where the index is valid for all types T</param>
        /// <returns>The object cast to type T</returns>
        static public T GetValueAt<T>(this System.Array parameters, int index)
        {
            // Parameters are stored flat as Name, Type, Value triples, so the value of parameter n
            // sits at n*3+2. For example, index 0 reads element 2 and index 1 reads element 5. An
            // index past the last triple throws from Array.GetValue before the null check.
            object parameter = parameters.GetValue((index * 3 ) + 2); // skew the indices so that the value is the 3rd element of each parameter group

            if (parameter != null)
            {
                // This is an unbox or reference cast, so T must be the stored type exactly. A
                // boxed int read as long throws InvalidCastException.
                return (T)parameter;
            }

            throw new ArgumentNullException(string.Format("Parameters '{0}' do not contain parameter of type {1} at index {2}", parameters.ToString(), typeof(T), index));
        }
    }
    #endregion
}
