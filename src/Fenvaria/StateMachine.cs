/*
 * A stack-based state machine for an owner object of type T. ObjectStateMachine keeps its states
 * in a list whose last element is current. Enter pushes a state and suspends the one below, Exit
 * pops and resumes the one below with a return value, GoTo replaces the top, and Trigger offers an
 * event to states from the top down. ObjectState gives each state access to the machine and the
 * owner, and wraps these calls so that a state exiting from below the top first unwinds the states
 * above it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenvaria
{
	public class ObjectState<T>
	{
		public readonly string name;
		public ObjectStateMachine<T> machine;

		public ObjectState()
		{
			// Defaults the name to the runtime class name, for example "IdleState".
			name = this.GetType().Name;
		}
		public ObjectState(string name)
		{
			this.name = name;
		}

        /// <summary>
        /// Valid only once Enter or GoTo has set machine.
        /// </summary>
        public T instance {
            get { return machine.instance; }
        }

        public bool CanExit()
        {
        	return machine.CanExit(this);
        }
        /// <summary>
        /// Does nothing if this state is not on the stack. Otherwise the states above it exit
        /// first, so the final pop removes this state.
        /// </summary>
        public void Exit(object retval = null)
        {
			if (CanExit())
			{
				if (machine.HasChildren (this)) 
				{
					machine.Unwind (this);
				}
				machine.Exit(retval);
			}
        }
        /// <summary>
        /// Pushes onto the top of the stack, which is above this state only when this state is
        /// current.
        /// </summary>
        public void Enter(ObjectState<T> newState, params object[] args)
        {
            machine.Enter(newState, args);
        }
        /// <summary>
        /// Like Exit, this first unwinds the states above, so the replacement takes this state's
        /// place.
        /// </summary>
        public void GoTo(ObjectState<T> newState, params object[] args)
        {
			if (CanExit())
			{
				if (machine.HasChildren (this)) 
				{
					machine.Unwind (this);
				}
            	machine.GoTo(newState, args);
			}
        }

		public virtual void OnEnter(object[] args)
		{
		}
		public virtual void OnExit()
		{
		}
		public virtual void OnSuspend(ObjectState<T> nextState)
		{
		}
        public virtual void OnResume(ObjectState<T> prevState, object retval)
        {
        }
		// Return 'true' if this state has handled the trigger, false otherwise
		// Base implementation blocks the event
		public virtual bool OnTrigger(string trigger, params object[] args)
		{
			return true;
		}
    }

    public class ObjectStateMachine<T>
    {

		public T instance;
        public ObjectStateMachine(T instance)
        {
            this.instance = instance;
        }
        public ObjectState<T> currentState
        {
            get
            {
                // Top of the stack, or null when the stack is empty.
                return IsEmpty() ? null : _stack[_stack.Count - 1];
            }
        }

        public bool IsEmpty()
        {
            return _stack.Count == 0;
        }

        public void Enter(ObjectState<T> newState, params object[] args)
        {
            newState.machine = this;

            if (!IsEmpty())
            {
                // The outgoing top learns what replaced it before the new state's OnEnter runs.
                this.currentState.OnSuspend(newState);
            }
            _stack.Add(newState);
            newState.OnEnter(args);
        }

        public bool CanExit(ObjectState<T> state)
        {
            return _stack.Contains(state);
        }

        public void Exit(object retval = null)
        {
            if (IsEmpty())
            {
                return;
            }

            var exiting = currentState;
            // OnExit runs after removal, so during it currentState already points at the state
            // below.
            _stack.Remove(exiting);
            exiting.OnExit();
            if (IsEmpty())
            {
                return;
            }

            var resuming = currentState;
            // Only the newly exposed state resumes; it receives the popped state and retval.
            resuming.OnResume(exiting, retval);
        }

        public void Unwind(ObjectState<T> toState)
        {
            if (IsEmpty())
            {
                return;
            }
            if (currentState == toState)
            {
                return;
            }
            if (!_stack.Contains(toState))
            {
                return;
            }

            // Each pass exits one state with a null retval, resuming the one below, until toState
            // is on top.
            while (currentState != toState)
            {
                Exit();
            }
        }

        public bool HasChildren(ObjectState<T> state)
        {
            if (IsEmpty())
            {
                return false;
            }
            if (!_stack.Contains(state))
            {
                return false;
            }

            // True when the state is on the stack but something sits above it.
            return currentState != state;
        }

        public void GoTo(ObjectState<T> newState, params object[] args)
        {
            newState.machine = this;

            // Replacement neither suspends nor resumes: the old top only gets OnExit, and the
            // state beneath it gets no OnResume.
            if (!IsEmpty())
            {
                var exiting = currentState;
                _stack.Remove(currentState);
                exiting.OnExit();
            }
            _stack.Add(newState);
            newState.OnEnter(args);
        }

        public bool Trigger(string trigger, params object[] args)
        {
            if (IsEmpty())
            {
                return false;
            }

            // Find the top-most state that blocks this event

            for (int i = (_stack.Count - 1); i >= 0; --i)
            {
                // For example, with [Idle, Redeem] on the stack, Redeem's default true stops
                // "Redeem" before Idle sees it.
                var state = _stack[i];
                if (state.OnTrigger(trigger, args))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Index 0 is the bottom state; the last element is current.
        /// </summary>
        List<ObjectState<T>> _stack = new List<ObjectState<T>>();
    }
}
