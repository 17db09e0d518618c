INSERT INTO Tbl_Libros VALUES (1, 'Dune', 'Arena y especia en Arrakis', 'Ciencia ficción', '1965-08-01', 19.90);
INSERT INTO Tbl_Libros VALUES (2, 'cien años de soledad', 'Macondo y los Buendía', 'Realismo mágico', '1967-05-30', 12.50);
INSERT INTO Tbl_Libros VALUES (3, 'Ficciones', 'Laberintos y espejos', 'Cuentos', '1944-01-01', 9.00);
