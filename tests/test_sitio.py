"""Starts the site as ./start.sh does, with the books of libros.sql and files of their own in uploads/."""
import json, os, re, signal, subprocess, time, urllib.error, urllib.request
import pytest

RAIZ = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
UPLOADS = os.path.join(RAIZ, 'src/IxneTor/IxneTor/uploads')
ARCHIVOS = ['dune.pdf', 'DUNE.jpeg', 'Dune.jpg', 'Dune.txt', 'Dune 2.pdf']


def pedir(ruta):
    try:
        with urllib.request.urlopen('http://127.0.0.1:8080' + ruta, timeout=120) as respuesta:
            return respuesta.read().decode()
    except urllib.error.HTTPError as error:
        return error.read().decode()


@pytest.fixture(scope='module', autouse=True)
def sitio():
    for nombre in ARCHIVOS:
        open(os.path.join(UPLOADS, nombre), 'w').close()
    proceso = subprocess.Popen([os.path.join(RAIZ, 'start.sh'), os.path.join(RAIZ, 'tests/libros.sql')], start_new_session=True)
    try:
        for _ in range(300):
            try:
                if 'Your application' in pedir('/Home/About'):
                    break
            except OSError:
                pass
            time.sleep(1)
        yield proceso
    finally:
        os.killpg(proceso.pid, signal.SIGTERM)
        proceso.wait()
        for nombre in ARCHIVOS:
            os.remove(os.path.join(UPLOADS, nombre))


def test_about_y_contact_muestran_su_mensaje():
    assert '<p>Your application description page.</p>' in pedir('/Home/About')
    assert '<p>Your contact page.</p>' in pedir('/Home/Contact')


def test_index_lista_los_libros_por_titulo_con_sus_archivos():
    libros = pedir('/').split('<script>')[0].split('<div class="libro">')[1:]
    assert [re.search('<h2>(.*)</h2>', libro).group(1) for libro in libros] == ['cien a&#241;os de soledad', 'Dune', 'Ficciones']
    assert set(re.findall(r'<(a href|img src)="([^"]+)"', libros[1])) == {
        ('a href', '/uploads/dune.pdf'), ('img src', '/uploads/DUNE.jpeg'), ('img src', '/uploads/Dune.jpg')}
    assert '1965-08-01 | 19.90' in libros[1]
    assert '/uploads/' not in libros[0] + libros[2]


def test_filtrar_por_titulo_resena_y_genero():
    def titulos(filtro):
        return [datos['Libro']['Title_libro'] for datos in json.loads(pedir('/Home/Filtrar?filtro=' + filtro))]
    assert titulos('DUNE') == ['Dune']
    assert titulos('laberintos') == ['Ficciones']
    assert titulos('realismo') == ['cien años de soledad']
    assert titulos('nada%20de%20esto') == []
    dune = json.loads(pedir('/Home/Filtrar?filtro=arrakis'))[0]
    assert (dune['Libro']['Precio'], dune['ArchivosCoincidentesPDF'], sorted(dune['ArchivosCoincidentesJPG'])) == (
        19.9, ['/uploads/dune.pdf'], ['/uploads/DUNE.jpeg', '/uploads/Dune.jpg'])


def test_pagina_de_error_si_la_base_no_responde(sitio):
    subprocess.run(['pkill', '-g', str(sitio.pid), '-f', 'sqlserver.py'])
    assert 'An error occurred while processing your request.' in pedir('/')
