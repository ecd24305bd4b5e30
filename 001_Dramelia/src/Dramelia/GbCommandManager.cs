/*
 * Keeps one shared stack of GbCommand objects and drives their lifecycle. start cancels the
 * commands the new one displaces, pushes it, hands it the current model and runs it by kind. A
 * Single command runs once and is popped and disposed if it is still on top. Interrupt and
 * Continue commands are activated and then stepped by commandLoop. cancel and cancelAll unwind the
 * stack through exit and then reactivate whatever is left on top, while setting model pushes the
 * new model into every stacked command and its controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Dramelia
{
    public class GbCommandManager
    {
        /// <summary>
        /// Created once when the type loads; the constructor is private, so Current is the only
        /// instance.
        /// </summary>
        static GbCommandManager current = new GbCommandManager();

        /// <summary>
        /// The top entry is the active command; entries below are resumed through activate when the
        /// ones above exit.
        /// </summary>
        Stack<GbCommand> commandStack;
        GbModel currentModel;

        GbCommandManager()
        {
            commandStack = new Stack<GbCommand>();
        }
        #region Properties
        public static GbCommandManager Current
        {
            get { return current; }
        }
        public GbModel model
        {
            get { return currentModel; }
            // Commands already on the stack, and their controllers, get the new model too, not
            // only commands started later.
            set
            {
                currentModel = value;
                GbCommand command;
                foreach (GbCommand item in commandStack)
                {
                    command = item;
                    command.model = value;
                    if (command.controller != null) command.controller.model = value;
                }
            }
        }
        #endregion

        public void start(GbCommand cmd)
        {
            // cancel runs before push, so the new command is never among the ones it removes.
            cancel(cmd);
            push(cmd);

            cmd.model = currentModel; // 始める前に必ずモデルは必要
            cmd.nextStep = 0;
            cmd.Step = 0;
            switch (cmd.CommandKind)
            {
                case GbCommandType.Single:
                    cmd.doCommand();
                    // If doCommand started another command that is now on top, this Single command
                    // stays on the stack instead of being popped.
                    if (cmd == peek())
                    {
                        IDisposable disposable = pop();
                        if (disposable != null) disposable.Dispose();
                    }
                    break;
                case GbCommandType.Interrupt:
                case GbCommandType.Continue:
                    cmd.activate();
                    if (cmd == peek())
                    {
                        commandLoop();
                    }
                    else
                    {
                        // activate put another command on top, so that one is activated instead of
                        // entering the loop.
                        if (peek() != null) peek().activate();
                    }
                    break;
            }
        }

        /// <summary>
        /// A Step of -2 marks a finished command. Each pass runs the top command, stores its
        /// returned step in Step and nextStep, and on -2 exits it and reactivates the one below.
        /// Passes continue while a command without a controller is on top, so the method returns
        /// once a controller-driven command is on top or the stack is empty. The stack must be
        /// non-empty on entry, since the first peek result is dereferenced.
        /// </summary>
        public void commandLoop()
        {
            GbCommand p;
            do
            {
                p = peek();
                if (p.Step != -2)
                {
                    int n = p.doCommand();
                    p.Step = n;
                    p.nextStep = n;
                    p.UpdatePrompt();
                }
                if (p.Step == -2)
                {
                    exit();
                    p = peek();
                    if (p != null) p.activate();
                }
                p = peek();
            }
            while (p != null && p.controller == null);
        }

        /// <summary>
        /// Pops, cancels and exits top commands that conflict with newCmd, then reactivates the new
        /// top. An empty stack returns at once, with nothing reactivated.
        /// </summary>
        public void cancel(GbCommand newCmd)
        {
            if (commandStack.Count == 0) return;
            GbCommand p;
            switch (newCmd.CommandKind)
            {
                case GbCommandType.Single:
                case GbCommandType.Interrupt:
                    p = peek();
                    if (p != null)
                    {
                        // A Continue on top always stops the unwinding. A Single on top is always
                        // removed. Other commands are removed only by an Interrupt whose level is
                        // at most theirs; for example, an Interrupt at level 2 removes an
                        // Interrupt at level 3 but stops at level 1.
                        while (p.CommandKind != GbCommandType.Continue && (p.CommandKind == GbCommandType.Single || (newCmd.level <= p.level && newCmd.CommandKind == GbCommandType.Interrupt)))
                        {
                            p.cancel();
                            exit();
                            p = peek();
                            if (p == null) break;
                        }
                    }
                    break;
                case GbCommandType.Continue:
                    p = peek();
                    if (p != null)
                    {
                        do
                        {
                            // Every command is removed until a non-Single command with a lower
                            // level than newCmd is reached; for example, a Continue at level 2
                            // stops at an Interrupt at level 1 but removes one at level 3.
                            if (p.CommandKind != GbCommandType.Single && newCmd.level > p.level) break;
                            p.cancel();
                            exit();
                            p = peek();
                        } while (p != null);
                    }
                    break;
            }
            if (peek() != null) peek().activate();
        }

        public void cancelAll()
        {
            // The bottom command is kept. With one or no command nothing is cancelled and nothing
            // is reactivated.
            if (commandStack.Count <= 1) return;
            GbCommand p = peek();
            if (p != null)
            {
                while (commandStack.Count > 1)
                {
                    p.cancel();
                    exit();
                    p = peek();
                    if (p == null) break;
                }
            }
            GbCommand peek2 = peek();
            if (peek2 != null) peek2.activate();
        }
        public void exit()
        {
            if (commandStack.Count > 0)
            {
                GbCommand peek = commandStack.Peek();
                IDisposable disposable;
                // The top command receives a NaN coordinate through UpdateCoordinate before it is
                // popped and disposed.
                Ge3dPoint v1 = new Ge3dPoint(double.NaN);
                peek.UpdateCoordinate(ref v1);
                disposable = commandStack.Pop();
                if (disposable != null) disposable.Dispose();
            }
        }

        public GbCommand peek()
        {
            return commandStack.Count == 0 ? null : commandStack.Peek();
        }

        public GbCommand pop()
        {
            return commandStack.Count == 0 ? null : commandStack.Pop();
        }

        /// <summary>
        /// Returns the command just below the top by popping and re-pushing the top. Returns null
        /// with fewer than two commands.
        /// </summary>
        public GbCommand previous()
        {
            if (commandStack.Count > 1)
            {
                GbCommand p = commandStack.Pop();
                GbCommand peek = commandStack.Peek();
                commandStack.Push(p);
                return peek;
            }
            return null;
        }

        public void push(GbCommand p)
        {
            commandStack.Push(p);
        }

        public GbCommand[] commands()
        {
            // Stack.ToArray lists the top command first.
            return commandStack.ToArray();
        }
    }
}
