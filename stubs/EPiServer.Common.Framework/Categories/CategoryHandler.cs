// Stand-in for the common framework's categories (EPiServer.Common.Categories): a tree of named
// categories kept in PostgreSQL; a path names a category by the names from the root, "A/B".
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using EPiServer.Common.Data;

namespace EPiServer.Common.Categories
{
    public interface ICategory
    {
        int ID { get; }
        string Name { get; }
        IList<ICategory> Children { get; }
    }

    public class Category : ICategory
    {
        public Category(string name)
        {
            Name = name;
        }

        public int ID { get; internal set; }

        public string Name { get; private set; }

        public ICategory Parent { get; set; }

        public IList<ICategory> Children
        {
            get { return CategoryHandler.Load("spEPiServerCommonGetChildCategories", ID); }
        }
    }

    public class CategoryHandler
    {
        private static readonly CategoryHandler s_instance = new CategoryHandler();

        public static CategoryHandler Instance
        {
            get { return s_instance; }
        }

        /// <summary>The category at the path, or null.</summary>
        public ICategory GetCategory(string path)
        {
            return Load("spEPiServerCommonGetCategoryByPath", path).FirstOrDefault();
        }

        /// <summary>The category with the ID, or null.</summary>
        public ICategory GetCategory(int id)
        {
            return Load("spEPiServerCommonGetCategory", id).FirstOrDefault();
        }

        public ICategory AddCategory(Category category)
        {
            category.ID = (int)DatabaseHandler.Instance.GetScalar("spEPiServerCommonAddCategory", category.Name, category.Parent == null ? (object)null : category.Parent.ID);
            return category;
        }

        internal static IList<ICategory> Load(string procedure, object arg)
        {
            List<ICategory> categories = new List<ICategory>();
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader(procedure, arg))
            {
                while (reader.Read())
                    categories.Add(new Category(reader.GetString(1)) { ID = reader.GetInt32(0) });
            }
            return categories;
        }
    }
}
