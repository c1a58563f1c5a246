namespace LibUsbDotNet
{
    using System;
    using System.IO;

    /// <summary>
    ///    FileSystemWatcher that does not throw exceptions when
    ///    it is disposed.
    /// </summary>
    public class CustomFileSystemWatcher : FileSystemWatcher
    {
        #region Properties / Methods / Events / Etc...

        /// <summary>
        ///    Disposes the watcher, writing any exception to the
        ///    console instead of throwing it.
        /// </summary>
        /// <param name="disposing"> true to release managed resources. </param>
        protected override void Dispose(bool disposing)
        {
            // This also runs when the finalizer calls Dispose(false), so finalizer-thread errors
            // are caught too.
            try
            {
                // Any exception from the base dispose is swallowed, so Dispose never throws to the
                // caller. Disposal may stop partway, though, with resources left unreleased.
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                // Only the message is written; the exception type and stack trace are dropped.
                // Every exception type is caught here, not just I/O errors.
                Console.WriteLine("InternalFileSystemWatcher Dispose Exception:" + ex.Message);
            }
        }

        #endregion Properties / Methods / Events / Etc...

        #region Constructors and Destructors

        /// <summary>
        ///    Initializes a new instance of the <see cref="CustomFileSystemWatcher" /> class.
        /// </summary>
        /// <param name="path"> The path. </param>
        public CustomFileSystemWatcher(string path) : base(path)
        {
        }

        /// <summary>
        ///    Initializes a new instance of the <see cref="CustomFileSystemWatcher" /> class.
        /// </summary>
        public CustomFileSystemWatcher()
            : base()
        {
        }

        #endregion Constructors and Destructors
    }
}
