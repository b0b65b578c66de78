/*
 * Callbacks a validation run uses to report each segment's data, progress and log lines.
 */
using System.Collections;

namespace bradato.validation
{
    public interface viEventSink
    {
        void OnData(string segmName, ArrayList arrData);
        void OnProgress(int tick);
        void OnProgressMax(int maxTick);
        void OnLog(string log);
        void OnLog(string log, bradato.parser.viSegment segm);
    }
}
