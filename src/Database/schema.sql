CREATE TABLE SUCURSALES (
    Codigo INT PRIMARY KEY,
    Nombre VARCHAR(100)
)
GO
CREATE PROCEDURE ApiBuscarTest
AS
BEGIN
    SELECT Nombre FROM SUCURSALES;
END
GO
CREATE TABLE IMPUESTOS (
    Codigo INT PRIMARY KEY,
    PorcentajeImpuesto DECIMAL(5,2)
)
GO
CREATE TABLE TASA_CAMBIO (
    Fecha DATETIME,
    Valor DECIMAL(18,4)
)
GO
CREATE TABLE INVENTARIO (
    CodigoBarra VARCHAR(50) PRIMARY KEY,
    Nombre VARCHAR(100),
    Existencia DECIMAL(18,2),
    PrecioDetal DECIMAL(18,2),
    PrecioMayor DECIMAL(18,2),
    PrecioAfiliado DECIMAL(18,2),
    PrecioPromocion DECIMAL(18,2),
    TipoImpuesto INT,
    Promocion INT,
    FechaInicial DATETIME,
    FechaFinal DATETIME
)
GO
CREATE TABLE TOMA_FISICA_MAE (
    NumeroPagina INT PRIMARY KEY,
    Fecha DATETIME,
    Observacion VARCHAR(200),
    Usuario VARCHAR(50),
    Status INT
)
GO
CREATE TABLE TOMA_FISICA_DET (
    NumeroPagina INT,
    Item INT,
    CodigoBarra VARCHAR(50),
    Cantidad INT,
    PRIMARY KEY (NumeroPagina, Item)
)
GO
CREATE PROCEDURE ApiBuscarTomaFisicaMae
AS
BEGIN
    SELECT M.NumeroPagina, M.Fecha, M.Observacion, M.Usuario, M.Status, COALESCE(SUM(D.Cantidad), 0) AS Cantidad
    FROM TOMA_FISICA_MAE M LEFT JOIN TOMA_FISICA_DET D ON D.NumeroPagina = M.NumeroPagina
    GROUP BY M.NumeroPagina, M.Fecha, M.Observacion, M.Usuario, M.Status
    ORDER BY M.NumeroPagina;
END
GO
CREATE PROCEDURE ApiBuscarTomaFisicaPost @NumeroPagina INT, @CodigoBarra VARCHAR(50)
AS
BEGIN
    SELECT M.NumeroPagina, M.Fecha, M.Observacion, D.CodigoBarra, I.Nombre, D.Cantidad
    FROM TOMA_FISICA_MAE M
    INNER JOIN TOMA_FISICA_DET D ON D.NumeroPagina = M.NumeroPagina
    LEFT JOIN INVENTARIO I ON I.CodigoBarra = D.CodigoBarra
    WHERE M.NumeroPagina = @NumeroPagina AND D.CodigoBarra = @CodigoBarra;
END
GO
CREATE PROCEDURE ApiBuscarTomaFisicaDetalle @NumeroPagina INT
AS
BEGIN
    SELECT D.NumeroPagina, D.Item, D.CodigoBarra, I.Nombre, D.Cantidad
    FROM TOMA_FISICA_DET D LEFT JOIN INVENTARIO I ON I.CodigoBarra = D.CodigoBarra
    WHERE D.NumeroPagina = @NumeroPagina
    ORDER BY D.Item;
END
GO
CREATE PROCEDURE ApiProcesarToma @CodigoBarra VARCHAR(50), @NumeroPagina INT, @Observacion VARCHAR(200)
AS
BEGIN
    INSERT INTO TOMA_FISICA_MAE (NumeroPagina, Fecha, Observacion, Status)
    SELECT @NumeroPagina, GETDATE(), @Observacion, 0
    WHERE NOT EXISTS (SELECT 1 FROM TOMA_FISICA_MAE WHERE NumeroPagina = @NumeroPagina);
    UPDATE TOMA_FISICA_DET SET Cantidad = Cantidad + 1
    WHERE NumeroPagina = @NumeroPagina AND CodigoBarra = @CodigoBarra;
    INSERT INTO TOMA_FISICA_DET (NumeroPagina, Item, CodigoBarra, Cantidad)
    SELECT @NumeroPagina, (SELECT COALESCE(MAX(Item), 0) + 1 FROM TOMA_FISICA_DET WHERE NumeroPagina = @NumeroPagina), @CodigoBarra, 1
    WHERE NOT EXISTS (SELECT 1 FROM TOMA_FISICA_DET WHERE NumeroPagina = @NumeroPagina AND CodigoBarra = @CodigoBarra);
END
GO
