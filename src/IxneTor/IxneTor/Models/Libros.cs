/*
 * Reads book rows with plain ADO.NET from the SQL Server database behind the FASTBOOKSEntities
 * connection string. It also finds uploaded files for a book by comparing file names against its
 * title. The two methods are independent, and the controller calls ObtenerArchivosPorTitulo once
 * per book, so each call rescans the uploads folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.IO;

namespace IxneTor.Models
{
    public class DatosLibros
    {
        public static List<Tbl_Libros> ObtenerLibros()
        {
            List<Tbl_Libros> listaLibro = new List<Tbl_Libros>();
            string entityConnectionString = ConfigurationManager.ConnectionStrings["FASTBOOKSEntities"].ConnectionString;

            // The builder strips the Entity Framework metadata and leaves the provider string that
            // SqlConnection accepts.
            EntityConnectionStringBuilder entityConnectionStringBuilder = new EntityConnectionStringBuilder(entityConnectionString);
            string connectionString = entityConnectionStringBuilder.ProviderConnectionString;




            // This sort gives Index its alphabetical order.
            string consulta = "SELECT * FROM Tbl_Libros ORDER BY Title_Libro ASC";
            using (SqlConnection conexion = new SqlConnection(connectionString))
            {
                SqlCommand comando = new SqlCommand(consulta, conexion);
                conexion.Open();

                SqlDataReader lector = comando.ExecuteReader();
                while (lector.Read())
                {
                    Tbl_Libros libro = new Tbl_Libros();
                    // Every column must be non-NULL, because a DBNull value makes its cast throw.
                    libro.ID_LiBRO = (int)lector["ID_LiBRO"];
                    libro.Title_libro = (string)lector["Title_libro"];
                    libro.Reseña_libro = (string)lector["Reseña_libro"];
                    libro.Genero_libro = (string)lector["Genero_libro"];
                    libro.Publicacion_libro = (DateTime)lector["Publicacion_libro"];
                    libro.Precio = (decimal)lector["Precio"];

                    listaLibro.Add(libro);
                }

                lector.Close();
            }

            return listaLibro;
        }

        public static List<string> ObtenerArchivosPorTitulo(string tituloLibro)
        {
            List<string> archivosCoincidentes = new List<string>();

            // MapPath needs a live request through HttpContext.Current, and outside a request
            // Current is null and this throws. GetFiles throws if the folder is missing, and it
            // lists only top-level files.
            string carpetaUploads = System.Web.HttpContext.Current.Server.MapPath("~/uploads");
            string[] archivos = Directory.GetFiles(carpetaUploads);

            foreach (string rutaArchivo in archivos)
            {
                string nombreArchivoSinExtension = Path.GetFileNameWithoutExtension(rutaArchivo);

                // The whole base name must equal the title, ignoring case, so for the title
                // "Dune", dune.pdf and DUNE.jpg match but "Dune 2.pdf" does not.
                if (nombreArchivoSinExtension.Equals(tituloLibro, StringComparison.OrdinalIgnoreCase))
                {
                    string nombreArchivo = Path.GetFileName(rutaArchivo);
                    // ToAbsolute turns the app-relative path into one rooted at the application's
                    // virtual directory, for example /uploads/dune.pdf when the app runs at the
                    // site root.
                    string rutaRelativa = System.Web.VirtualPathUtility.ToAbsolute("~/uploads/" + nombreArchivo);
                    archivosCoincidentes.Add(rutaRelativa);
                }
            }

            return archivosCoincidentes;
        }


    }
}
