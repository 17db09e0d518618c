"""Stand-in for SQL Server, where none can be had: just enough TDS on 127.0.0.1:1433 for SqlClient
to log in without TLS, send a batch or sp_executesql with nvarchar parameters and read the rows,
run on an in-memory SQLite database loaded at start from the .sql files named.
Usage: python3 stubs/sqlserver.py schema.sql [rows.sql ...]
"""
import datetime, decimal, re, socketserver, sqlite3, struct, sys, threading

COLACION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
db = sqlite3.connect(':memory:', check_same_thread=False)
candado = threading.Lock()


def texto(s, largo='B'):
    datos = s.encode('utf-16-le')
    return struct.pack('<' + largo, len(datos) // (2 if largo == 'B' else 1)) + datos


def columna(nombre):
    """TDS type info and value encoder for a column, from the type the schema declares for it."""
    tipo = tipos.get(nombre.lower(), 'nvarchar')
    if tipo.startswith('int'):
        return b'\x26\x04', lambda v: b'\x04' + struct.pack('<i', v)
    if tipo == 'date':
        return b'\x28', lambda v: b'\x03' + (datetime.date.fromisoformat(v).toordinal() - 1).to_bytes(3, 'little')
    if tipo.startswith('decimal'):
        precision, escala = map(int, re.findall(r'\d+', tipo))
        return bytes([0x6A, 17, precision, escala]), lambda v: bytes([17, v >= 0]) + abs(
            int(decimal.Decimal(str(v)).scaleb(escala))).to_bytes(16, 'little')
    return b'\xe7\x40\x1f' + COLACION, lambda v: texto(str(v), 'H')


def parametros(datos):
    """sp_executesql's nvarchar parameters: [(name, value), ...], @stmt and @params first."""
    lista, i = [], 6  # FF FF 0A 00 (sp_executesql) and 2 option bytes
    while i < len(datos):
        largo = datos[i]
        nombre = datos[i + 1:i + 1 + 2 * largo].decode('utf-16-le')
        i += 2 + 2 * largo + 1  # name, status byte, type E7
        maximo = struct.unpack_from('<H', datos, i)[0]
        i += 7  # max length, collation
        valor = b''
        if maximo == 0xFFFF:  # PLP: total length, then chunks until an empty one
            i += 8
            while n := struct.unpack_from('<I', datos, i)[0]:
                valor += datos[i + 4:i + 4 + n]
                i += 4 + n
            i += 4
        else:
            n = struct.unpack_from('<H', datos, i)[0]
            valor = datos[i + 2:i + 2 + n]
            i += 2 + n
        lista.append((nombre, valor.decode('utf-16-le')))
    return lista


def consulta(tipo, datos):
    datos = datos[struct.unpack_from('<I', datos)[0]:]  # ALL_HEADERS
    if tipo == 0x01:
        sql, valores = datos.decode('utf-16-le'), {}
    else:
        lista = parametros(datos)
        sql, valores = lista[0][1], {nombre[1:]: valor for nombre, valor in lista[2:]}
    with candado:
        cursor = db.execute(sql, valores)
        filas = cursor.fetchall()
    salida = b''
    if cursor.description:
        columnas = [columna(d[0]) for d in cursor.description]
        salida = b'\x81' + struct.pack('<H', len(columnas)) + b''.join(
            b'\0\0\0\0\x01\0' + info + texto(d[0]) for (info, _), d in zip(columnas, cursor.description))
        for fila in filas:
            salida += b'\xd1' + b''.join(codificar(v) for (_, codificar), v in zip(columnas, fila))
    return salida + struct.pack('<BHHQ', 0xFD, 0x10, 0xC1, len(filas))


PRELOGIN = bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2])  # VERSION, ENCRYPTION: not supported
LOGINACK = b'\x01\x74\x00\x00\x04' + texto('IxneTor stand-in') + b'\x0f\x00\x00\x00'
LOGIN = (b'\xe3\x08\x00\x07\x05' + COLACION + b'\x00' + b'\xad' + struct.pack('<H', len(LOGINACK)) + LOGINACK
         + struct.pack('<BHHQ', 0xFD, 0, 0, 0))


class Conexion(socketserver.StreamRequestHandler):
    def handle(self):
        while True:
            datos = b''
            while True:
                cabecera = self.rfile.read(8)
                if len(cabecera) < 8:
                    return
                tipo, estado, largo = struct.unpack('>BBH', cabecera[:4])
                datos += self.rfile.read(largo - 8)
                if estado & 0x01:
                    break
            respuesta = {0x12: lambda: PRELOGIN, 0x10: lambda: LOGIN}.get(tipo, lambda: consulta(tipo, datos))()
            for i in range(0, len(respuesta), 4088):
                trozo = respuesta[i:i + 4088]
                self.wfile.write(struct.pack('>BBHHBB', 0x04, i + 4088 >= len(respuesta), len(trozo) + 8, 0, 1, 0) + trozo)


if __name__ == '__main__':
    for ruta in sys.argv[1:]:
        with open(ruta, encoding='utf-8-sig') as f:
            # SQL Server's default collation compares text without regard to case (SQLite's LIKE already does)
            db.executescript(re.sub(r'(?i)(char\(\w+\))', r'\1 COLLATE NOCASE', f.read()))
    tipos = {c[1].lower(): c[2].lower() for (tabla,) in db.execute("SELECT name FROM sqlite_master WHERE type = 'table'")
             for c in db.execute('PRAGMA table_info("%s")' % tabla)}
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Conexion).serve_forever()
