/*
 * Builds the book listing page and a JSON search endpoint. Both pair each row of Tbl_Libros with
 * the files in the uploads folder whose name without extension equals the book's title. The
 * matches are split into PDF and JPEG lists inside a DatosViewModel. Index gets every book,
 * sorted, from DatosLibros.ObtenerLibros. Filtrar runs its own LIKE query and then matches files
 * the same way, once per book. About and Contact only set a message.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Web.Mvc;
using IxneTor.Models;

namespace IxneTor.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            // ObtenerLibros returns the books sorted by title, and the view models keep that order
            // with one entry per book.
            List<Tbl_Libros> listaLibros = DatosLibros.ObtenerLibros();

            List<DatosViewModel> datosViewModel = new List<DatosViewModel>();

            foreach (var libro in listaLibros)
            {
                List<string> archivosCoincidentesTodos = DatosLibros.ObtenerArchivosPorTitulo(libro.Title_libro); // Obtiene todos los archivos
                List<string> archivosCoincidentesPDF = new List<string>();
                List<string> archivosCoincidentesJPG = new List<string>();

                // Each file path is routed by its ending. Paths ending in .pdf go to the PDF list
                // and .jpg or .jpeg to the image list. Anything else is dropped, including
                // upper-case endings such as .PDF, because this EndsWith overload is
                // case-sensitive.
                foreach (var archivo in archivosCoincidentesTodos)
                {
                    if (archivo.EndsWith(".pdf"))
                    {
                        archivosCoincidentesPDF.Add(archivo);
                    }
                    else if (archivo.EndsWith(".jpg") || archivo.EndsWith(".jpeg"))
                    {
                        archivosCoincidentesJPG.Add(archivo);
                    }
                }

                DatosViewModel datos = new DatosViewModel
                {
                    Libro = libro,
                    ArchivosCoincidentesPDF = archivosCoincidentesPDF,
                    ArchivosCoincidentesJPG = archivosCoincidentesJPG
                };

                datosViewModel.Add(datos);
            }

            return View(datosViewModel);
        }

        [HttpGet]
        public JsonResult Filtrar(string filtro)
        {
            List<Tbl_Libros> listaLibros = new List<Tbl_Libros>();
            List<DatosViewModel> datosViewModel = new List<DatosViewModel>();

            // The configured string is in Entity Framework format with metadata, and only its
            // ProviderConnectionString part can be opened by SqlConnection.
            string entityConnectionString = ConfigurationManager.ConnectionStrings["FASTBOOKSEntities"].ConnectionString;
            EntityConnectionStringBuilder entityConnectionStringBuilder = new EntityConnectionStringBuilder(entityConnectionString);
            string connectionString = entityConnectionStringBuilder.ProviderConnectionString;

            // There is no ORDER BY here, so rows come in whatever order the server returns, unlike
            // in Index.
            string consulta = "SELECT * FROM Tbl_Libros " +
                " where Title_libro like @filtro" +
                " OR Reseña_libro like @filtro" +
                " OR Genero_libro like @filtro";

            using (SqlConnection conexion = new SqlConnection(connectionString))
            {
                SqlCommand comando = new SqlCommand(consulta, conexion);
                // The value is wrapped in % for a substring match, so filtro "sol" becomes "%sol%"
                // and matches sol anywhere in the title, review or genre. A null filtro becomes
                // "%%". The single parameter serves all three LIKE clauses.
                comando.Parameters.AddWithValue("@filtro", "%" + filtro + "%");
                conexion.Open();

                SqlDataReader lector = comando.ExecuteReader();
                while (lector.Read())
                {
                    Tbl_Libros libro = new Tbl_Libros();
                    // Each cast needs a non-NULL column of exactly that type, and a DBNull value
                    // throws InvalidCastException.
                    libro.ID_LiBRO = (int)lector["ID_LiBRO"];
                    libro.Title_libro = (string)lector["Title_libro"];
                    libro.Reseña_libro = (string)lector["Reseña_libro"];
                    libro.Genero_libro = (string)lector["Genero_libro"];
                    libro.Publicacion_libro = (System.DateTime)lector["Publicacion_libro"];
                    libro.Precio = (decimal)lector["Precio"];
                    listaLibros.Add(libro);
                }

                // The file matching runs inside the using block, so the connection stays open
                // during the folder scans.
                foreach (var libro in listaLibros)
                {
                    List<string> archivosCoincidentesTodos = DatosLibros.ObtenerArchivosPorTitulo(libro.Title_libro);
                    List<string> archivosCoincidentesPDF = new List<string>();
                    List<string> archivosCoincidentesJPG = new List<string>();

                    foreach (var archivo in archivosCoincidentesTodos)
                    {
                        if (archivo.EndsWith(".pdf"))
                        {
                            archivosCoincidentesPDF.Add(archivo);
                        }
                        else if (archivo.EndsWith(".jpg") || archivo.EndsWith(".jpeg"))
                        {
                            archivosCoincidentesJPG.Add(archivo);
                        }
                    }

                    DatosViewModel datos = new DatosViewModel
                    {
                        Libro = libro,
                        ArchivosCoincidentesPDF = archivosCoincidentesPDF,
                        ArchivosCoincidentesJPG = archivosCoincidentesJPG
                    };

                    datosViewModel.Add(datos);
                }


                lector.Close();
            }

            // AllowGet is needed because this action answers GET requests, and without it MVC
            // refuses to return JSON for GET.
            return Json(datosViewModel, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Pairs one book with the app-absolute URLs of its matching PDF and image files, and is
        /// also the JSON shape that Filtrar returns.
        /// </summary>
        public class DatosViewModel
        {
            public Tbl_Libros Libro { get; set; }
            public List<string> ArchivosCoincidentesPDF { get; set; }
            public List<string> ArchivosCoincidentesJPG { get; set; }
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }
    }
}
