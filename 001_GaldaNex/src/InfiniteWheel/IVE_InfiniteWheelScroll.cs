using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace InfiniteWheel
{
    /// <Summary>
    /// The infinity scroll class using the mouse scrolling to rotate items.
    /// </Summary>
    public class IVE_InfiniteWheelScroll : InfiniteWheelMouseScroll
    {
        public bool MouseInteraction = true;
        private bool   lastMouseInteraction = true;
        public List<CurveConfig> WheelConfig = new List<CurveConfig>();
        private CurveConfig currentConfig = null;

        /// <summary>
        /// Gets specify the current object is detached or not.
        /// </summary>
        public bool Detached { get; protected set; } = false;

        /// <summary>
        /// Gets a reference for object when it is detached.
        /// </summary>
        public InfiniteWheelItem DetachedItem { get; protected set; } = null;

        /// <summary>
        /// A reference for item when it is detached.
        /// </summary>
        public InfiniteWheelItem VoidItem = null;


        //-----------------------------------------------------------------
        /// <summary>
        /// Set Amplitud Values.
        /// </summary>
        /// <param name="a">Amplitud value.</param>
        public void SetAmplitud( Vector3 a )
        {
            // Requires a config to have been set; currentConfig starts as null.
            currentConfig.amplitud_x = a.x;
            currentConfig.amplitud_y = a.y;
            currentConfig.amplitud_z = a.z;
        }

        /// <summary>
        /// Get amplitud values.
        /// </summary>
        public Vector3 GetAmplitud()
        {
            var v = new Vector3();
            v.x = currentConfig.amplitud_x;
            v.y = currentConfig.amplitud_y;
            v.z = currentConfig.amplitud_z;
            return v;
        }

        /// <summary>
        /// Get the current config index.
        /// </summary>
        public int GetConfig()
        {
            return int.Parse( currentConfig.name );
        }

        public void SetConfig( int index, Vector3 a )
        {
            // The config is switched first so the amplitude lands on the new clone. If SetConfig
            // returns early (bad index or detached), the amplitude goes to the existing clone.
            SetConfig( index );
            SetAmplitud( a );
        }

        public void SetConfig( int index )
        {
            if( transform == null ) return;

            if( index < 0 || index >= WheelConfig.Count ) return;
            // The config cannot change while an item is out of the ring.
            if( Detached == true ) return;

            // Only one clone is kept under this transform. The previous one is destroyed at once,
            // so it is gone before the new one is parented.
            if( currentConfig != null )
                GameObject.DestroyImmediate( currentConfig.gameObject );

            // A copy is made so amplitude edits change the clone and never the WheelConfig entry.
            // The edits are lost on the next SetConfig.
            currentConfig = GameObject.Instantiate<CurveConfig>( WheelConfig[ index ] );
            // The clone is named with its index because GetConfig and SwitchConfig read the index
            // back with int.Parse; renaming the clone makes them throw.
            currentConfig.name = index.ToString();
            currentConfig.transform.SetParent( transform );
            wheelController.premadeWheelConfig = currentConfig;
            wheelController.premadeWheelConfig.Setting();
        }

        /// <summary>
        /// Switch the curve config.
        /// </summary>
        public void SwitchConfig()
        {
            // With no config yet, this starts at 0. Otherwise it cycles, e.g. with 3 configs: 2
            // wraps to 0.
            int index = 0;
            if( currentConfig != null )
            {
                index = int.Parse( currentConfig.name );
                index ++;
                if( index >= WheelConfig.Count ) index = 0;
            }
            SetConfig( index );
        }

//-----------------------------------------------------------------
        /// <summary>
        /// Perform a rotation.
        /// </summary>
        /// <param name="steps">The number of object steps to jump.</param>
        /// <returns>True when the wheel is moving to some direction. Otherwise False.</returns>
        public bool MoveLeft( int steps )
        {
            if( Detached == true ) return false;
            // Any running motion is snapped to its target first, so the new steps are added to a
            // resting position instead of stacking on a half-finished move.
            EndMoving();
            wheelController.offset_destination -= steps * wheelController.StepSpace();
            return wheelController.offset_destination != wheelController.offset;
        }

        /// <summary>
        /// Perform a rotation.
        /// </summary>
        /// <param name="steps">The number of object steps to jump.</param>
        /// <returns>True when the wheel is moving to some direction. Otherwise False.</returns>
        public bool MoveRight( int steps )
        {
            if( Detached == true ) return false;
            EndMoving();
            wheelController.offset_destination += steps * wheelController.StepSpace();
            return wheelController.offset_destination != wheelController.offset;
        }

        /// <summary>
        /// Choose a object and go to it.
        /// </summary>
        /// <param name="objectName">Name of the object to choose.</param>
        /// <returns>True when the wheel is moving to some direction. Otherwise False.</returns>
        public bool MoveToObject( string objectName )
        {
            return MoveToObject( GetObjectIndex( objectName ) );
        }

        /// <summary>
        /// Choose a object and go to it.
        /// </summary>
        /// <param name="index">The index of the object to choose.</param>
        /// <returns>True when the wheel is moving to some direction. Otherwise False.</returns>
        public bool MoveToObject( int index )
        {
            int step;
            bool rotateLeft;
            StepFromItem( index, out step, out rotateLeft );
            if( step <= 0 )
                return false;
            if( rotateLeft == true )
                return MoveLeft( step );
            return MoveRight( step );
        }

        /// <summary>
        /// Calculate the steps from the selected item to the item by name.
        /// </summary>
        /// <param name="objectName">Name of the object. Ex: ( "A", "B", "C" etc ).</param>
        /// <param name="step">The steps to reach a object using by index.</param>
        /// <param name="rotateLeft">The direction of the object ( True = Left ).</param>
        public void StepFromItem( string objectName, out int step, out bool rotateLeft )
        {
            StepFromItem( GetObjectIndex( objectName ), out step, out rotateLeft );
        }

        /// <summary>
        /// Calculate the steps from the selected item to the item by index.
        /// </summary>
        /// <param name="index">Index of the object ( From 0 to wheelController.items.Count ).</param>
        /// <param name="step">The steps to reach a object using by index.</param>
        /// <param name="rotateLeft">The direction of the object ( True = Left ).</param>
        public void StepFromItem( int index, out int step, out bool rotateLeft )
        {
            rotateLeft = false;
            step = -1;

            if( Detached == true ) return;

            var selectedIndex = GetSelectedIndex();

            if( selectedIndex < 0 )
                return;

            // Step stays -1 for an out-of-range index (including -1 from an unknown name) or the
            // current item, so MoveToObject returns false.
            if( index < 0 || index >= wheelController.items.Count || index == selectedIndex )
                return;

            // Takes the shorter way round, and ties go right. With 8 items and selected 1: target
            // 3 gives 2 steps left; target 6 gives 8-5 = 3 steps right. Selected 6, target 1 gives
            // 3 steps left. Selected 0, target 4 gives 4 steps right.
            step = Mathf.Abs( index - selectedIndex );

            if( index - selectedIndex > 0 )
            {
                if( (float) step < wheelController.items.Count / 2f )
                    rotateLeft = true;
                else
                    step = wheelController.items.Count - step;
            }
            else
            {
                if( (float) step > wheelController.items.Count / 2f )
                {
                    rotateLeft = true;
                    step = wheelController.items.Count - step;
                }
            }
        }

        /// <summary>
        /// Set the object by index switched of step.
        /// </summary>
        /// <param name="steps">Steps that will jump.</param>
        public void SetByStep( int steps )
        {
            if( Detached == true ) return;
            // Clamping to ±Count keeps the sum at -Count or above, so a single addition of Count
            // makes it non-negative before the modulo. E.g. 5 items, current 1, steps -3: -2, then
            // 3. Needs at least one item, or % throws.
            steps = Mathf.Clamp( steps, -wheelController.items.Count, wheelController.items.Count );
            wheelController.currentIndex += steps;
            if( wheelController.currentIndex < 0 )
                wheelController.currentIndex += wheelController.items.Count;
            wheelController.currentIndex %= wheelController.items.Count;
            MoveImmediate( GetObjectOffset( wheelController.currentIndex ) );
        }

        /// <summary>
        /// Set the target object. If object doesn't exists, the function will do nothing.
        /// </summary>
        /// <param name="objectName">Name of the object. Ex: ( "A", "B", "C" etc ).</param>
        /// <returns>Return true when the object exists. Otherwise false.</returns>
        public bool SetObject( string objectName )
        {
            return SetObject( GetObjectIndex( objectName ) );
        }

        /// <summary>
        /// Set the target object. If object doesn't exists, the function will do nothing.
        /// </summary>
        /// <param name="index">Index of the object ( From 0 to wheelController.items.Count ).</param>
        /// <returns>Return true when the object exists. Otherwise false.</returns>
        public bool SetObject( int index )
        {
            if( Detached == true ) return false;
            if( index < 0 || index >= wheelController.items.Count ) return false;
            MoveImmediate( GetObjectOffset( index ) );
            return true;
        }

        private void MoveImmediate( float destination )
        {
            // Setting both values removes the gap that Moving() checks, so the wheel lands without
            // animation.
            wheelController.offset = wheelController.offset_destination = destination;
            wheelController.MoveByScroller( true );
        }

        /// <summary>
        /// Get if the objects are moving or not.
        /// </summary>
        /// <returns>True is objects are moving.</returns>
        public bool Moving()
        {
            return wheelController.offset != wheelController.offset_destination;
        }

        /// <summary>
        /// End the moviment deadly.
        /// </summary>
        public void EndMoving()
        {
            wheelController.offset = wheelController.offset_destination;
            wheelController.MoveByScroller( true );
        }

        /// <summary>
        /// Get the index of the object.
        /// </summary>
        /// <param name="objectName">Name of the object. Ex: ( "A", "B", "C" etc ).</param>
        /// <returns>The index of the object.</returns>
        public int GetObjectIndex( string objectName )
        {
            // Case-insensitive match; FindIndex gives -1 when no name matches.
            return wheelController.items.FindIndex( x => x.name.ToUpper() == objectName.ToUpper() );
        }

        /// <summary>
        /// Get a reference to the game object selected by name.
        /// </summary>
        /// <param name="objectName">Name of the object. Ex: ( "A", "B", "C" etc ).</param>
        public GameObject GetObject( string objectName )
        {
            var i = wheelController.items.FindIndex( x => x.name.ToUpper() == objectName.ToUpper() );
            if( i >= 0 )
                return wheelController.items[ i ].gameObject;
            return null;
        }

        /// <summary>
        /// Get the index of the current selected object.
        /// </summary>
        public int GetSelectedIndex()
        {
            // Returns -1 while in motion, so callers treat mid-rotation as having no selection.
            if( Moving() == true ) return -1;
            return wheelController.currentIndex;
        }

        /// <summary>
        /// Get the item of the current selected object.
        /// </summary>
        public InfiniteWheelItem GetSelectedItem()
        {
            if( wheelController.items.Count == 0 ) return null;
            var index = GetSelectedIndex();
            if( index < 0 ) return null;
            return wheelController.items[ index ];
        }

        /// <summary>Get the offset of the object.</summary>
        /// <param name="index">Index of the object ( From 0 to wheelController.items.Count).</param>
        private float GetObjectOffset( int index )
        {
            // Offset falls as index rises, e.g. 8 items, index 2: 6 × StepSpace. Index 0 gives a
            // full turn, Count × StepSpace. This matches MoveLeft lowering the offset to reach a
            // higher index.
            return wheelController.StepSpace() * ( wheelController.items.Count - index );
        }

        /// <summary>
        /// Set the visualization of the object by time.
        /// </summary>
        /// <param name="time">The number of ticks to change</param>
        public void SetOffset( float time )
        {
            if( Detached == true ) return;
            float currentOffset = GetObjectOffset( wheelController.currentIndex );
            // Time is measured in steps from the current item, not from the live offset; 0.5 shows
            // the wheel halfway to the neighbouring item.
            float delta = time * wheelController.StepSpace();
            MoveImmediate( currentOffset + delta );
        }

        /// <summary>
        /// Get the current object selected.
        /// </summary>
        /// <returns>A reference to the game object in the centre.</returns>
        public GameObject GetChoosenObject()
        {
            // While detached, the slot holds VoidItem, so the detached item is returned instead.
            if( Detached == true )
                return DetachedItem.gameObject;

            var item = GetSelectedItem();
            if( item == null ) return null;
            return item.gameObject;
        }

        /// <summary>
        /// Detach the object from the link.
        /// </summary>
        /// <returns>The gameObject which was detached.</returns>
        public GameObject Detach()
        {
            // The selected index is -1 while moving, so detaching is only allowed at rest.
            if( Moving() == true ) return null;
            if( Detached == true ) return null;

            DetachedItem = GetSelectedItem();

            if( DetachedItem == null ) return null;

            // Saved so Attach can restore whatever the setting was before detaching.
            lastMouseInteraction = MouseInteraction;

            MouseInteraction = false;
            Detached = true;

            // VoidItem keeps the list length and the indices unchanged, so offsets and step counts
            // still hold while the item is out.
            wheelController.items[ GetSelectedIndex() ] = VoidItem;
            DetachedItem.gameObject.transform.SetParent( null );

            // Listeners receive the action name and the item's GameObject on the "Carousel"
            // channel; Attach sends the same shape.
            Engine.BroadcastAll( "Carousel", new object[] { "Detach", DetachedItem.gameObject } );

            return DetachedItem.gameObject;
        }

        /// <summary>Attach the object from the link.</summary>
        /// <param name="setPoint">Define initial animation value for selected item.</param>
        /// <returns>The gameObject which was detached and attached automatically.</returns>
        public GameObject Attach( bool setPoint )
        {
            if( Detached == false ) return null;
            if( DetachedItem == null ) return null;

            // The detached item must carry a IVE_Animation component.
            var anim = DetachedItem.gameObject.GetComponent<IVE_Animation>();

            anim.fbStatus = IVE_Animation.ForeBack.Background;

            if( setPoint == true )
                anim.Set( 0 );

            DetachedItem.gameObject.transform.SetParent( transform );

            // All movement methods refuse while Detached, so this is the same slot the item left.
            wheelController.items[ GetSelectedIndex() ] = DetachedItem;

            Detached = false;

            MouseInteraction = lastMouseInteraction;

            Engine.BroadcastAll( "Carousel", new object[] { "Attach", DetachedItem.gameObject } );

            return DetachedItem.gameObject;
        }
    }
}
