// Stand-in for PowerShell's Cmdlet: the processing steps a cmdlet overrides and WriteObject.
// Invoke runs the steps in PowerShell's order and returns what the cmdlet wrote.
using System.Collections;
using System.Collections.Generic;

namespace System.Management.Automation
{
    public abstract class Cmdlet
    {
        private List<object> _output;

        protected virtual void BeginProcessing()
        {
        }

        protected virtual void ProcessRecord()
        {
        }

        protected virtual void EndProcessing()
        {
        }

        public void WriteObject(object sendToPipeline)
        {
            if (_output == null)
                throw new InvalidOperationException("WriteObject is only allowed while the cmdlet is invoked.");
            _output.Add(sendToPipeline);
        }

        public IEnumerable Invoke()
        {
            _output = new List<object>();
            try
            {
                BeginProcessing();
                ProcessRecord();
                EndProcessing();
                return _output;
            }
            finally
            {
                _output = null;
            }
        }
    }
}
