CREATE TABLE Tbl_Libros (
    ID_LiBRO int NOT NULL PRIMARY KEY,
    Title_libro nvarchar(200) NOT NULL,
    Reseña_libro nvarchar(4000) NOT NULL,
    Genero_libro nvarchar(100) NOT NULL,
    Publicacion_libro date NOT NULL,
    Precio decimal(10, 2) NOT NULL
);
