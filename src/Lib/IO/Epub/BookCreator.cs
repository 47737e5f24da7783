namespace Lib.IO.Epub
{
    /// <summary>
    /// 著者情報
    /// </summary>
    public class BookCreator
    {
        /// <summary>
        /// The MARC relator code of an author.
        /// </summary>
        public static readonly string RoleAut = "aut";
        /// <summary>
        /// The MARC relator code of an illustrator.
        /// </summary>
        public static readonly string RoleIll = "ill";
        /// <summary>
        /// The MARC relator code of a translator.
        /// </summary>
        public static readonly string RoleTrl = "trl";

        /// <summary>
        /// 著者名
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// 役割。指定しない場合は <c>null</c>
        /// </summary>
        public string Role { get; }

        public BookCreator(string name) : this(name, null) { }

        public BookCreator(string name, string role)
        {
            Name = name;
            Role = role;
        }
    }
}
