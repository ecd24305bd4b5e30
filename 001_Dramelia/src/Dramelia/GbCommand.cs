/*
 * Serves as the base for commands that run against a GbModel through a GbController. Subclasses
 * implement doCommand and track their progress in the step, next-step, level and exit-code fields.
 * Callers observe a command through four events: prompt, information, coordinate and prompt-input.
 * Both cancel and Dispose stop the attached controller, dispose it and detach it. For a command
 * whose type is not Single, cancel first drives doCommand once more with step -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dramelia
{
    public abstract class GbCommand : IDisposable
    {
        protected GbCommandType m_type;
        /// <summary>
        /// Holds the current stage of the command; cancel sets it to -1 before calling doCommand,
        /// so an implementation can recognise cancellation by that value.
        /// </summary>
        protected int m_step;
        protected int m_level;
        protected int m_exitCode;
        protected int m_nextStep;
        protected bool m_isContinued;
        protected GbModel m_model;
        protected GbController m_controller;
        /// <summary>
        /// These handler fields back the explicit event accessors below. Delegate.Remove yields
        /// null once the last handler is removed, so every raise path checks for null before
        /// invoking.
        /// </summary>
        protected GbCommandPromptUpdate m_promptEventHandler;
        protected GbCommandInformation m_informationEventHandler;
        protected GbCommandCoordUpdate m_coordEventHandler;
        protected GbCommandUpdatePromptInput m_promptInputEventHandler;
        public abstract int doCommand();
        public GbCommandType CommandKind { get { return m_type; } set { m_type = value; } }
        public int Step {  get { return m_step; } set { m_step = value; } }
        public int level { get { return m_level; } set { m_level = value; } }
        public int exitCode { get { return m_exitCode; } set { m_exitCode = value; } }
        public int nextStep { get { return m_nextStep; } set { m_nextStep = value; } }
        public bool isContinued { get { return m_isContinued;} set { m_isContinued = value; } }
        public GbModel model { get { return m_model; } set { m_model = value; } }
        public GbController controller { get { return m_controller; } set { m_controller = value; } }
        public event GbCommandPromptUpdate promptEvent { add { m_promptEventHandler = (GbCommandPromptUpdate)Delegate.Combine(m_promptEventHandler, value); } remove { m_promptEventHandler = (GbCommandPromptUpdate)Delegate.Remove(m_promptEventHandler, value); } }
        private void RaisePromptEvent(GbCommand sender, int stepValue, int inputCount)
        {
            if (this.m_promptEventHandler != null)
            {
                this.m_promptEventHandler(this, stepValue, inputCount);
            }
        }
        /// <summary>
        /// Reports the current step together with the controller's input count, or 0 when no
        /// controller is attached; for example, step 2 with no controller raises (this, 2, 0).
        /// </summary>
        public void UpdatePrompt()
        {
            int inputCount = 0;
            GbController current = this.m_controller;
            if (current != null)
            {
                inputCount = current.inputCount;
            }
            this.RaisePromptEvent(this, this.m_step, inputCount);
        }
        public event GbCommandInformation informationEvent { add { m_informationEventHandler = (GbCommandInformation)Delegate.Combine(m_informationEventHandler, value); } remove { m_informationEventHandler = (GbCommandInformation)Delegate.Remove(m_informationEventHandler, value); } }
        private void RaiseInformationEvent(GbCommand sender, string message, int first, int second)
        {
            if (this.m_informationEventHandler != null)
            {
                this.m_informationEventHandler(this, message, first, second);
            }
        }
        /// <summary>
        /// Invokes the information handlers directly, applying the same null check as
        /// RaiseInformationEvent.
        /// </summary>
        public void DisplayInformation(string A_0,
            int A_1, int A_2)
        {
            if (this.m_informationEventHandler != null)
            {
                this.m_informationEventHandler(this, A_0,
                    A_1, A_2);
            }
        }
        public event GbCommandCoordUpdate coordEvent { add { m_coordEventHandler = (GbCommandCoordUpdate)Delegate.Combine(m_coordEventHandler, value); } remove { m_coordEventHandler = (GbCommandCoordUpdate)Delegate.Remove(m_coordEventHandler, value); } }
        /// <summary>
        /// The point is passed by reference, so a handler may adjust it and the caller of
        /// UpdateCoordinate sees the changed value.
        /// </summary>
        private void RaiseCoordEvent(GbCommand sender, ref Ge3dPoint pt)
        {
            if (this.m_coordEventHandler != null)
            {
                this.m_coordEventHandler(sender, ref pt);
            }
        }
        public void UpdateCoordinate(ref Ge3dPoint pt)
        {
            this.RaiseCoordEvent(this, ref pt);
        }
        public event GbCommandUpdatePromptInput promptInputEvent { add { m_promptInputEventHandler = (GbCommandUpdatePromptInput)Delegate.Combine(m_promptInputEventHandler, value); } remove { m_promptInputEventHandler = (GbCommandUpdatePromptInput)Delegate.Remove(m_promptInputEventHandler, value); } }
        private void RaisePromptInputEvent(string inputString)
        {
            if (this.m_promptInputEventHandler != null)
            {
                this.m_promptInputEventHandler(inputString);
            }
        }
        public void UpdatePromptInput(string inputString)
        {
            RaisePromptInputEvent(inputString);
        }
        public void clearSelection()
        {
            GbModel currentModel = this.m_model;
            // Clearing and the changed notification happen only when a selection exists and is
            // non-empty, so an empty selection raises no model change.
            if (currentModel != null && currentModel.selection != null && this.m_model.selection.count() > 0)
            {
                this.m_model.selection.clear();
                this.m_model.changed();
            }
        }
        /// <summary>
        /// Model, controller and the prompt-input handler stay at their default null. The type
        /// starts as Single, so cancel skips the doCommand call unless a subclass changes it.
        /// </summary>
        public GbCommand() :
        base()
        {
            this.m_promptEventHandler = null;
            this.m_informationEventHandler = null;
            this.m_coordEventHandler = null;
            this.m_level = 0;
            this.m_step = 0;
            this.m_nextStep = 0;
            this.m_exitCode = 0;
            this.m_isContinued = false;
            this.m_type = GbCommandType.Single;
        }
        /// <summary>
        /// Performs the same controller teardown as cancel, minus the doCommand step.
        /// </summary>
        private void DisposeManaged()
        {
            GbController current = this.m_controller;
            if (current != null)
            {
                current.chainOfCommand = false;
                this.m_controller.cancel();
                IDisposable disposable = this.m_controller;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                this.m_controller = null;
            }
            GC.SuppressFinalize(this);
        }
        public virtual void activate()
        {
        }
        public virtual void cancel()
        {
            // Step -1 lets doCommand undo or finish its partial work, and the prompt is then
            // refreshed with that step.
            if (this.m_type != GbCommandType.Single)
            {
                this.m_step = -1;
                this.doCommand();
                this.UpdatePrompt();
            }
            GbController current = this.m_controller;
            if (current != null)
            {
                // Chaining is switched off before the controller is cancelled and disposed.
                current.chainOfCommand = false;
                this.m_controller.cancel();
                IDisposable disposable = this.m_controller;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                // Nulling the reference makes a later cancel or Dispose skip the controller block.
                this.m_controller = null;
            }
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Only the true path releases anything; a false argument does nothing.
            if (A_0)
            {
                this.DisposeManaged();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
