/*
 * The book entity, whose property names match the column names that the SQL readers read by name.
 */
namespace IxneTor
{
    using System;
    
    public class Tbl_Libros
    {
        public int ID_LiBRO { get; set; }
        public string Title_libro { get; set; }
        public string Reseña_libro { get; set; }
        public string Genero_libro { get; set; }
        public System.DateTime Publicacion_libro { get; set; }
        public decimal Precio { get; set; }
    }
}
