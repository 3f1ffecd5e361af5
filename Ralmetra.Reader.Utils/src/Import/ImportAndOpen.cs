/*
 * Declares the import contract: a blocking Import that returns a result, StartImport overloads
 * with no return value (one carries a user state), a setting for duplicate handling, and an
 * OnStateChange event.
 */
using Ralmetra.Core.Epub;
using Ralmetra.Reader.IO;
using System;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Mobile.Localization;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Utils.Import
{
    /// <summary>
    /// Choices for an import that finds the document already present: use it, update it, add a new
    /// copy, fail, or ask.
    /// </summary>
    public enum DuplicateDetectedAction
    {
        USE_EXISTING,
        UPDATE,
        ADD_NEW,
        FAIL,
        ASK
    }

    public interface ICoverGenerator
    {
        void SaveCover(String filePath, String coverFile);
    }

    public interface IImporter {
        
        DuplicateDetectedAction DuplicateAction { get; set; }

        void StartImport(String filePath, ContentType type);
        ImportResult Import(String filePath, ContentType type);

        void StartImport(String filePath, ContentType type, Object userState);

        event Action<ImportEventArgs> OnStateChange;
    }


    /// <summary>
    /// Stages an import reports, numbered from the start through document, version, file and cover
    /// steps to success, failure or cancel outcomes.
    /// </summary>
    public enum ImportState {
        STARTED = 0,
        DOCUMENT_CREATED = 1,
        WLL_CREATE_VERSION = 2,
        VERSION_CREATED = 3,
        FILE_COPY_IN_PROGRESS = 4,
        CONTENT_CREATED = 5,
        COVER_CREATED = 6,
        SUCCESS = 7,
        SUCCESS_ON_DUPLICATE = 8,
        FAILED = 9,
        FAILED_ON_DUPLICATE = 10,
        CANCELED = 11
    }
}
