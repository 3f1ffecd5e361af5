/*
 * Holds the outcome of a database migration as an immutable value of three flags, with three
 * preset combinations: no migration needed, success, and re-login required. Equality compares all
 * three flags, and the hash mixes them so that equal values hash alike.
 */
namespace Ralmetra.Mobile.Db.Migrator
{
    public struct MigrationResult : System.IEquatable<MigrationResult>
    {
        /// <summary>
        /// Multiplier applied before each XOR, so the position of each flag changes the hash.
        /// </summary>
        private const int HashFactor = 397;

        private MigrationResult(bool isSuccess, bool requireReLogin, bool noNeedForMigration)
        {
            IsSuccess = isSuccess;
            RequireReLogin = requireReLogin;
            NoNeedForMigration = noNeedForMigration;
        }

        public bool IsSuccess { get; }

        public bool RequireReLogin { get; }

        public bool NoNeedForMigration { get; }

        /// <summary>
        /// Among the presets this is true only for Success, because NoNeedToMigrate succeeds
        /// without doing any work.
        /// </summary>
        public bool MigrationWasPerformed => IsSuccess && !NoNeedForMigration;

        public override string ToString()
        {
            return $"{nameof(IsSuccess)}: {IsSuccess}, {nameof(RequireReLogin)}: {RequireReLogin}, {nameof(NoNeedForMigration)}: {NoNeedForMigration}";
        }

        public static readonly MigrationResult NoNeedToMigrate = new MigrationResult(true, false, true);
        public static readonly MigrationResult Success = new MigrationResult(true, false, false);
        /// <summary>
        /// The only preset whose IsSuccess is false.
        /// </summary>
        public static readonly MigrationResult ReLoginRequired = new MigrationResult(false, true, false);

        public bool Equals(MigrationResult other)
        {
            return IsSuccess == other.IsSuccess && RequireReLogin == other.RequireReLogin && NoNeedForMigration == other.NoNeedForMigration;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            // A boxed value of any other type fails the pattern and yields false.
            return obj is MigrationResult result && Equals(result);
        }

        public override int GetHashCode()
        {
            // Example for Success: true hashes to 1, so ((1 * 397) ^ 0) * 397 ^ 0 = 157609.
            return (((IsSuccess.GetHashCode() * HashFactor) ^ RequireReLogin.GetHashCode()) * HashFactor) ^ NoNeedForMigration.GetHashCode();
        }

        public static bool operator ==(MigrationResult x, MigrationResult y)
        {
            // Delegates to Equals so that the operators and Equals always agree.
            return x.Equals(y);
        }

        public static bool operator !=(MigrationResult x, MigrationResult y)
        {
            return !(x == y);
        }
    }
}
