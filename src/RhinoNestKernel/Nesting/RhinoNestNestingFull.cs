/*
 * Runs nesting passes on a background task until cancelled or done, raising an event with each
 * pass's nonzero results and reporting the share of copies left.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RhinoNestKernel.Kernel.Sheet;

namespace RhinoNestKernel.Nesting {
    /// <summary>
    /// Event payload pairing one pass's filtered results with their sheet; only the constructor
    /// sets them.
    /// </summary>
    public class PartialResult : EventArgs {
        private List<Kernel.Nesting.ResultKernel> _panel;
        private RhinoNestSheet _sheet;

        public PartialResult(List<Kernel.Nesting.ResultKernel> result, RhinoNestSheet sheet) {
            Panel = result;
            Sheet = sheet;
        }

        public List<Kernel.Nesting.ResultKernel> Panel {
            get { return _panel; }
            private set { _panel = value; }
        }

        public RhinoNestSheet Sheet {
            get { return _sheet; }
            private set { _sheet = value; }
        }
    }

    /// <summary>
    /// Nesting multithread
    /// </summary>
    public class RhinoNestNestingFull {
        public event EventHandler<PartialResult> OnNestingPartialResult;

        public RhinoNestNestingFull() { }

        public async Task NestAsync(ObjectManager objMan, RhinoNestSheet sheet, RhinoNestNestingParameters parameters, CancellationToken cancelToken, IProgress<double> progress = null) {
            // Everything below runs on a thread-pool thread, so event handlers and progress
            // callbacks must not assume the caller's thread.
            await Task.Run(() => {
                var total = objMan.TotalCopies();
                var nest = new RhinoNestNesting(objMan, sheet, parameters);
                bool proceed = true;
                while (proceed) {
                    // Cancellation is checked only between passes, because the token is not passed
                    // to DoNest.
                    if (cancelToken.IsCancellationRequested) break;
                    Kernel.Nesting.ResultKernel[] quadrat;
                    if (nest.DoNest(out quadrat, null)) {
                        // A pass that ends after cancellation is dropped and not published.
                        if (cancelToken.IsCancellationRequested) break;

                        var model = new List<Kernel.Nesting.ResultKernel>();

                        // Entries with ItemIdent 0 are dropped.
                        for (int i = 0; i < quadrat.Length; i++)
                            if (quadrat[i].ItemIdent != 0) model.Add(quadrat[i]);

                        // Progress is the share of copies still remaining: with 10 in total and 4
                        // left, it reports 0.4. The loop ends once none remain or a pass yields no
                        // entries.
                        var rem = objMan.TotalRemainingCopies();
                        
                        // Progress notify
                        progress?.Report((double)rem/total);
                        
                        OnNestingPartialResult?.Invoke(this, new PartialResult(model, sheet));

                        // cancellation / end checker
                        proceed = rem > 0 && model.Count > 0;
                    } else {
                        // A failed pass ends the loop without raising an event.
                        proceed = false;
                    }
                }
            });
        }
    }
}
