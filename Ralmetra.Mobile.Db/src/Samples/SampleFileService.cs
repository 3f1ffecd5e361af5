using System;
using System.IO;
using System.Reactive;
using Optional;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Samples.Models;

namespace Ralmetra.Mobile.Db.Samples
{
    /// <summary>
    /// A sample is one file, named by its FileName, in the same document folder as the
    /// publications.
    /// </summary>
    public class SampleFileService : PublicationFileService, ISampleFileService
    {
        static readonly Lazy<SampleFileService> Lazy = new Lazy<SampleFileService>(() => new SampleFileService());

        public static SampleFileService Instance => Lazy.Value;

        SampleFileService()
        {
        }

        public Option<string, Exception> GetSampleAbsolutePath(ISample sample) =>
            sample.FileName.SomeNotNull<string, Exception>(new Exception("missing sample file name"))
                  .Map(GetPathToPublicationDirectory);

        public Option<Unit, Exception> CheckSampleIsAccessible(ISample sample) =>
            GetSampleAbsolutePath(sample).FlatMap(path => File.Exists(path)
                ? Option.Some<Unit, Exception>(Unit.Default)
                : Option.None<Unit, Exception>(new FileNotFoundException("file not found", path)));

        /// <summary>
        /// A missing file or file name leaves nothing to delete; a failing delete throws.
        /// </summary>
        public void DeleteSampleFile(ISample sample) =>
            GetSampleAbsolutePath(sample).MatchSome(path =>
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            });
    }
}
